/*
 * Builds a ground disc showing a tower's or shield's reach under a given parent and toggles it on
 * demand. Init must run first: it loads and instantiates the rigged plane once, picks the
 * material, parents the plane, then keeps only its "Root" child in baseRange, hidden at zero
 * scale. ShowRangeIndicator and IsVisible act on that child, and they do nothing or return false
 * while it is unset.
 */
using UnityEngine;

public class RangeIndicator : MonoBehaviour
{
	protected GameObject baseRange;

	public void Init(float range, Transform parent, bool isShield = false)
	{
        if (range < 0.1f)
        {
            // Don't show range indicator if the tower range is too small.
            return;
        }

		// A second Init call leaves the existing indicator as it is.
		if (baseRange)
		{
			return;
		}

		Object prefab = ResourceManager.Load("Misc/Plane_Rigged");
		if (prefab)
		{
			baseRange = Instantiate(prefab) as GameObject;
		}

		if (!baseRange)
		{
			return;
		}

		SkinnedMeshRenderer skinnedRenderer = baseRange.GetComponentInChildren<SkinnedMeshRenderer>();
		baseRange.name = "Base Range";
		Animation anim = baseRange.GetComponent<Animation>();
		if (anim)
		{
			anim.enabled = false;
		}

		if (isShield)
		{
			skinnedRenderer.sharedMaterial = ResourceManager.Load("Materials/Shield_Range") as Material;
		}
		else
		{
			skinnedRenderer.sharedMaterial = ResourceManager.Load("Materials/Tower_Range") as Material;
		}

		baseRange.transform.parent = parent;
		baseRange.transform.localPosition = Vector3.zero;

		// From here on, baseRange refers to the Root child and not to the instantiated top object,
		// so all later scaling and activation apply to Root.
		baseRange = baseRange.transform.FindChild("Root").gameObject;
		baseRange.transform.localScale = Vector3.zero;
		baseRange.transform.rotation = Quaternion.identity;

		baseRange.SetActive(false);
	}

	public bool IsVisible()
	{
		if (!baseRange)
		{
			return false;
		}

		return baseRange.activeSelf;
	}

	public void ShowRangeIndicator(bool status, float range)
	{
		if (!baseRange)
		{
			return;
		}

		if (status)
		{
			if (!baseRange.activeSelf)
			{
				// The range is a radius and the scale sets the full width, so it is doubled; a
				// range of 5 gives scale 10 on every axis.
				float scale = range * 2.0f;
				baseRange.transform.localScale = new Vector3(scale, scale, scale);
				baseRange.SetActive(true);
			}
		}
		else
		{
			if (baseRange.activeSelf)
			{
				baseRange.transform.localScale = Vector3.zero;
				baseRange.SetActive(false);
			}
		}
	}
}
