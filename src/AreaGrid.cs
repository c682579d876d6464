using UnityEngine;

/// <summary>
/// The building area of a stronghold as square cells, indexed grid[x][y]; cell (0, 0) starts at
/// origin in the world and each cell is sideLength wide.
/// </summary>
public class AreaGrid
{
	public enum Status
	{
		Free,
		Occupied,
		Blocked
	}

	public Vector3 origin;
	public float sideLength;
	/// <summary>
	/// Cells along world x.
	/// </summary>
	public int gridWidth;
	/// <summary>
	/// Cells along world z.
	/// </summary>
	public int gridHeight;
	public Status[][] grid;

	public AreaGrid(Vector3 origin, float sideLength, int gridWidth, int gridHeight)
	{
		this.origin = origin;
		this.sideLength = sideLength;
		this.gridWidth = gridWidth;
		this.gridHeight = gridHeight;
		grid = new Status[gridWidth][];
		for (int x = 0; x < gridWidth; x++)
		{
			grid[x] = new Status[gridHeight];
		}
	}

	/// <summary>
	/// Makes every cell free again.
	/// </summary>
	public void Reset()
	{
		for (int x = 0; x < grid.Length; x++)
		{
			System.Array.Clear(grid[x], 0, grid[x].Length);
		}
	}
}
