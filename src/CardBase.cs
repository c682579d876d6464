/// <summary>
/// A card as a hand, chest or battle deck holds it: which card, its level and rarity, its kind,
/// the deck slot and how many copies.
/// </summary>
public class CardBase
{
	public eCardName Name;
	public int Level;
	public eCardRarity Rarity;
	public eCardType EntityType;
	public int Slot;
	public int Amount = 1;

	/// <summary>
	/// The card at the level the player owns it.
	/// </summary>
	public CardBase(CardData data)
	{
		Name = data.Name;
		Rarity = data.Rarity;
		EntityType = data.Type;
		Level = CardManager.GetCardLevel(data.Name);
	}

	public CardBase(CardBase source)
	{
		Name = source.Name;
		Level = source.Level;
		Rarity = source.Rarity;
		EntityType = source.EntityType;
		Slot = source.Slot;
		Amount = source.Amount;
	}

	public CardBase(eCardName name, int level, eCardRarity rarity, eCardType type, int slot)
	{
		Name = name;
		Level = level;
		Rarity = rarity;
		EntityType = type;
		Slot = slot;
	}

	internal virtual CardBase Clone()
	{
		return new CardBase(this);
	}
}
