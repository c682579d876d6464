// Stand-in for the Unity sample assets' BlurOptimized image effect: a camera component that keeps its settings; nothing is rendered.
using UnityEngine;

namespace UnitySampleAssets.ImageEffects
{
	public class BlurOptimized : MonoBehaviour
	{
	}
}
