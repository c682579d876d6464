using UnityEngine;

/// <summary>
/// The shadow mesh drawn under a unit; the unit turns its renderer off while it is removed and on
/// again when revived.
/// </summary>
public class UnitShadow : MonoBehaviour
{
	public SkinnedMeshRenderer skinnedMeshRenderer;

	void Awake()
	{
		if (skinnedMeshRenderer == null)
			skinnedMeshRenderer = GetComponentInChildren<SkinnedMeshRenderer>();
	}
}
