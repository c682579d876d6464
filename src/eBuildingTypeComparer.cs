/*
 * Compares building types by value and hashes each to its integer value, through one shared
 * Instance.
 */
using System.Collections.Generic;

internal class eBuildingTypeComparer : IEqualityComparer<eBuildingType>
{
	public static readonly eBuildingTypeComparer Instance = new eBuildingTypeComparer();

	public bool Equals(eBuildingType x, eBuildingType y)
	{
		return x == y;
	}

	public int GetHashCode(eBuildingType obj)
	{
		return (int)obj;
	}
}
