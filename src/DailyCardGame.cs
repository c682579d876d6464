/// <summary>
/// The daily card game's data: what each card pays.
/// </summary>
public class DailyCardGame
{
	/// <summary>
	/// One card of the day's deal: amount of the reward currency.
	/// </summary>
	public class CardDetails
	{
		public InGameCurrency reward;
		public int amount;
	}
}
