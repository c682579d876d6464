/*
 * Describes one upgrade level's stats, timing and price, and supplies an equality comparer for
 * upgrade types.
 */
using System.Collections.Generic;

public class UpgradeStat
{
    public UpgradeType type;
    public int level;
    public int xpIncrease;
    public int upgradingTime;
    public int amount;
    public PriceData price = new PriceData();
}

internal class UpgradeTypeComparer : IEqualityComparer<UpgradeType>
{
    public static readonly UpgradeTypeComparer Instance = new UpgradeTypeComparer();

    public bool Equals(UpgradeType x, UpgradeType y)
    {
        return x == y;
    }

    /// <summary>
    /// Hashes by the enum's underlying integer, so equal values always share a hash, matching
    /// Equals.
    /// </summary>
    public int GetHashCode(UpgradeType obj)
    {
        return (int)obj;
    }
}
