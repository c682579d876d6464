using UnityEngine;

/// <summary>
/// Helpers for placing and finding transforms in a hierarchy.
/// </summary>
public static class TransformExtensions
{
	/// <summary>
	/// Puts the transform at its parent's origin, unrotated and at scale one.
	/// </summary>
	public static void ResetLocal(this Transform transform)
	{
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
		transform.localScale = Vector3.one;
	}

	/// <summary>
	/// The first transform below root with the name, searched depth first; null when none.
	/// </summary>
	public static Transform FindChildByName(this Transform root, string name)
	{
		if (root == null)
			return null;
		for (int i = 0; i < root.childCount; i++)
		{
			Transform child = root.GetChild(i);
			if (child.name == name)
				return child;
			Transform found = FindChildByName(child, name);
			if (found != null)
				return found;
		}
		return null;
	}
}
