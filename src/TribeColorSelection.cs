/*
 * Swatch or symbol button in the gang creation panel. A click reports its emblem number or colour
 * to CreateGang according to its type, and SetSprite draws the button to match.
 */
using UnityEngine;

public class TribeColorSelection : MonoBehaviour {
    public enum Type
    {
        PrimaryColor,
        SecondaryColor,
        Symbol
    }
	public Type type;
	public CreateGang parentPanel;
    public int emblem;
    public BaseTribePanel.EmblemColor color = BaseTribePanel.EmblemColor.Blue;

    private void OnClick()
    {
		if(parentPanel == null) {
            return;
        }

        // Symbol buttons send emblem; both colour types send color.
        if (type == Type.Symbol)
        {
            parentPanel.SymbolSelected(emblem);
        }
        else if (type == Type.PrimaryColor)
        {
		    parentPanel.PrimaryColorSelected(color);
        }
		else if (type == Type.SecondaryColor) {
			parentPanel.SecondaryColorSelected(color);
		}
    }

    public void SetSprite()
    {
        UISprite sprite = GetComponent<UISprite>();
        if(!sprite) {
            return;
        }

        // Cleared sprite name; symbols draw their emblem untinted and simple, colour swatches draw
        // sliced and tinted.
        sprite.spriteName = string.Empty;

        if (type == Type.Symbol)
        {
            // Emblem 3, for example, uses the sprite Emblem_symbol_3.
            sprite.spriteName = "Emblem_symbol_" + emblem;
            sprite.type = UIBasicSprite.Type.Simple;
            sprite.color = Color.white;
        }
        else
        {
            // Colour swatches keep the empty sprite name; only the tint from EnumToColor marks
            // them.
            sprite.type = UIBasicSprite.Type.Sliced;
            sprite.color = BaseTribePanel.EnumToColor(color);
        }
    }
}
