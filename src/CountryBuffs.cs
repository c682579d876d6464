using UnityEngine;

/// <summary>
/// Bonuses of one country buff (the "COUNTRY_BUFF_xx" a flag maps to), in percent, and the
/// rules for raising a flag.
/// </summary>
public class CountryBuffs
{
	internal static int countryChangePrice;
	/// <summary>
	/// True: the flag unlocks at player level unlockLVL; false: at mansion level unlockLVL.
	/// </summary>
	internal static bool unlockWithPlayerLVL = true;
	internal static int unlockLVL;

	internal float upgrade_discount;
	internal float squad_repair_discount;
	internal float leader_upgrade_discount;

	internal static bool CanBeAccessed()
	{
		if (unlockWithPlayerLVL)
		{
			return GameManager.Instance != null && GameManager.Instance.XPLevel >= unlockLVL;
		}
		return BuildingManager.Instance != null && BuildingManager.Instance.GetBuildingLevel(eBuildingType.MANSION) >= unlockLVL;
	}
}
