/*
 * Adds Amount to the GameManager skull count on each click.
 */
using UnityEngine;
using DeltaDNA;

public class BuySkullsButton : MonoBehaviour
{
    public int Amount;

    void OnClick()
    {
        GameManager.Instance.Skulls += Amount;
    }
}
