using System.Collections.Generic;

/// <summary>
/// One level of a card: its "level" number and the items (units or power-ups) it holds, which
/// each subclass reads from "items".
/// </summary>
public abstract class CardLevelData
{
	private int _level;

	/// <summary>
	/// Items of the subclass's own item type.
	/// </summary>
	protected List<object> _items = new List<object>();

	public CardLevelData()
	{
	}

	public CardLevelData(JALROTIA_JSONObject j)
	{
		_level = j.GetInt("level", 0);
	}

	public int Level
	{
		get { return _level; }
	}

	public abstract void LoadItems(JALROTIA_JSONObject j);
}
