/// <summary>
/// Building move modes, NONE zero through MOVE_DESTROY three.
/// </summary>
public enum eBuildingMoveMode
{
	NONE,
	MOVE,
	MOVE_ACTIVE,
	MOVE_DESTROY
}
