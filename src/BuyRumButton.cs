/*
 * Adds the configured Amount of rum on each click.
 */
using UnityEngine;

public class BuyRumButton : MonoBehaviour
{
    public int Amount;

    void OnClick()
    {
        GameManager.Instance.AddRum(Amount, true);
    }
}
