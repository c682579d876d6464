/*
 * Adds nothing to Building; it is the type that wall corner pieces derive from and that
 * CreateNewWallPiece checks for.
 */
using UnityEngine;

public class BuildingWall : Building
{
    
}
