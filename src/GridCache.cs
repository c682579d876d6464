/// <summary>
/// Run lengths for the free-rectangle search: for each y, how many cells in a row are free up to
/// the last column aggregated. The entry one past the end is always 0, which closes open runs.
/// </summary>
public class GridCache
{
	private int[] _heights;

	public GridCache(int size)
	{
		_heights = new int[size + 1];
	}

	public void Clear()
	{
		System.Array.Clear(_heights, 0, _heights.Length);
	}

	/// <summary>
	/// Adds one column: a free cell lengthens its run, any other cell ends it.
	/// </summary>
	public void Aggregate(AreaGrid.Status[] column)
	{
		int count = System.Math.Min(column.Length, _heights.Length - 1);
		for (int y = 0; y < count; y++)
		{
			_heights[y] = column[y] == AreaGrid.Status.Free ? _heights[y] + 1 : 0;
		}
	}

	public int Get(int index)
	{
		return index >= 0 && index < _heights.Length ? _heights[index] : 0;
	}
}
