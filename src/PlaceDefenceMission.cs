/// <summary>
/// Achievement for defences placed: its value is how many of its building the stronghold has.
/// </summary>
public class PlaceDefenceMission : BaseAchievement
{
	public eBuildingType building = eBuildingType.NONE;

	public override int GetCurrentValue()
	{
		return BuildingManager.Instance != null ? BuildingManager.Instance.GetAmountOfBuilding(building, false) : 0;
	}
}
