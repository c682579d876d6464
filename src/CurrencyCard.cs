/*
 * Turns one reusable card view into a cold fusion, plasma or titanium reward. Each Make method
 * sets the localized title and the amount text and shows only that currency's icon, hiding the
 * other two. Each serialized reference is null-checked, so a prefab that lacks some of them still
 * updates the rest.
 */
using UnityEngine;

public class CurrencyCard : MonoBehaviour
{
    /// <summary>
    /// Assigned in the inspector and may be left empty.
    /// </summary>
    [SerializeField]
    private UILabel title;
    [SerializeField]
    private GameObject plasmaIcon;
    [SerializeField]
    private GameObject titaniumIcon;
    [SerializeField]
    private GameObject coldfusionIcon;
    [SerializeField]
    private UILabel amountLbl;

    /// <summary>
    /// Safe to call on a reused card: each Make call sets all three icons, so no icon from an
    /// earlier call stays visible.
    /// </summary>
    public void MakeColdfusion(int amount)
    {
        if (this.title != null)
        {
            this.title.text = Language.Get("COLDFUSION", "Text");
        }
        if (this.coldfusionIcon != null)
        {
            this.coldfusionIcon.SetActive(true);
        }
        if (this.titaniumIcon != null)
        {
            this.titaniumIcon.SetActive(false);
        }
        if (this.plasmaIcon != null)
        {
            this.plasmaIcon.SetActive(false);
        }
        if (this.amountLbl != null)
        {
            // The amount is shown as a plain integer with no formatting.
            this.amountLbl.text = amount.ToString();
        }
    }

    public void MakePlasma(int amount)
    {
        if (this.title != null)
        {
            this.title.text = Language.Get("PLASMA", "Text");
        }
        if (this.coldfusionIcon != null)
        {
            this.coldfusionIcon.SetActive(false);
        }
        if (this.titaniumIcon != null)
        {
            this.titaniumIcon.SetActive(false);
        }
        if (this.plasmaIcon != null)
        {
            this.plasmaIcon.SetActive(true);
        }
        if (this.amountLbl != null)
        {
            this.amountLbl.text = amount.ToString();
        }
    }

    public void MakeTitanium(int amount)
    {
        if (this.title != null)
        {
            this.title.text = Language.Get("TITANIUM", "Text");
        }
        if (this.coldfusionIcon != null)
        {
            this.coldfusionIcon.SetActive(false);
        }
        if (this.titaniumIcon != null)
        {
            this.titaniumIcon.SetActive(true);
        }
        if (this.plasmaIcon != null)
        {
            this.plasmaIcon.SetActive(false);
        }
        if (this.amountLbl != null)
        {
            this.amountLbl.text = amount.ToString();
        }
    }
}
