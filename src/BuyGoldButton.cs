/*
 * Clicking adds the configured Amount of gold through GameManager.
 */
using UnityEngine;

public class BuyGoldButton : MonoBehaviour
{
    public int Amount;

    private void OnClick()
    {
        DeltaDNA.Singleton<GameManager>.Instance.AddGold(this.Amount, true);
    }
}
