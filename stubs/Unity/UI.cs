// Stands in for the Unity engine: UnityEngine.UI, which the game imports but hardly uses (its UI is NGUI).
namespace UnityEngine.UI
{
	public class Text : Behaviour { }
}
