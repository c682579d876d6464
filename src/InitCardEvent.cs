/// <summary>
/// Replays the card set-up for a replay. The card's name, level and amount are copied from a
/// PlayerCard and saved under "N", "L" and "A". Execute adds them through CardManager.AddReplayCard
/// and then sets RefreshReplayCards. Load rejects a level below 1, a negative amount or a name that
/// does not parse.
/// </summary>
public class InitCardEvent : ReplayEvent
{
	private int m_Level;
	private int m_Amount;
	private eCardName m_Name;

	public InitCardEvent(PlayerCard card)
	{
		m_Level		= 	card.Level;
		m_Amount	=	card.Amount;
		m_Name		=	card.Name;
	}

	public InitCardEvent(JALROTIA_JSONObject obj)
	{
		Load(obj);
	}

	public override void Execute()
	{
		CardManager.AddReplayCard(m_Name, m_Amount, m_Level);
		CardManager.RefreshReplayCards = true;
	}

	public override JALROTIA_JSONObject Save()
	{
		JALROTIA_JSONObject obj = base.Save();

		obj.AddField("L", m_Level);
		obj.AddField("A", m_Amount);
		obj.AddField("N", m_Name.ToString());

		return obj;
	}

	public override bool Load(JALROTIA_JSONObject obj)
	{
		if (!base.Load(obj))
			return false;

		m_Level = obj.HasField("L") ? (int)obj["L"].n : -1;
		m_Amount = obj.HasField("A") ? (int)obj["A"].n : -1;

		if (m_Level < 1 || m_Amount < 0)
			return false;

		if (!ToolKit.TryParseEnum(ref m_Name, obj["N"].str))
			return false;
		return true;
	}
	public override string DebugPrint()
	{
		return GetType() + " Card name is " + m_Name.ToString() + " Level " + m_Level + " Amount " + m_Amount;
	}
}
