using UnityEngine;
using System;

/// <summary>
/// A rectangle of cells of the area grid: origin in grid cells, size in cells. Blocker sections
/// list theirs; a building's footprint is one too (id -10 standing for "none").
/// </summary>
[Serializable]
public struct AreaSubGrid
{
	public Vector2 origin;
	public int gridWidth;
	public int gridHeight;
	public int id;
	public bool useGrid;

	public AreaSubGrid(Vector2 origin, int gridWidth, int gridHeight)
	{
		this.origin = origin;
		this.gridWidth = gridWidth;
		this.gridHeight = gridHeight;
		id = 0;
		useGrid = true;
	}

	/// <summary>
	/// True when the two rectangles share at least one cell; touching edges do not count.
	/// </summary>
	public bool Intersects(AreaSubGrid other)
	{
		return origin.x < other.origin.x + other.gridWidth && other.origin.x < origin.x + gridWidth
			&& origin.y < other.origin.y + other.gridHeight && other.origin.y < origin.y + gridHeight;
	}
}
