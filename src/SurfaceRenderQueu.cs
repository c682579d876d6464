/*
 * Stores a base render queue, Transparent (3000) by default, and an integer offset, both editable
 * in the inspector.
 */
using UnityEngine;

public class SurfaceRenderQueu : MonoBehaviour
{
	public enum RenderQueu
	{
		Background = 1000,
		Geometry = 2000,
		AlphaTest = 2450,
		Transparent = 3000,
		Overlay = 4000
	}

	public int RenderQueuOffset;

	public SurfaceRenderQueu.RenderQueu BaseRenderQueu = SurfaceRenderQueu.RenderQueu.Transparent;
}
