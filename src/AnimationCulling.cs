using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Pauses registered building animations while they are off screen and lets them run again when
/// they come into view. The shared instance makes itself on first use and lives across levels.
/// </summary>
public class AnimationCulling : MonoBehaviour
{
	private static AnimationCulling s_Instance;

	public float checkInterval = 0.25f;
	/// <summary>
	/// Share of the screen size around it that still counts as in view.
	/// </summary>
	public float screenMargin = 0.1f;

	private List<Animation> animations = new List<Animation>();
	private float sinceCheck;

	public static AnimationCulling sharedInstance
	{
		get
		{
			if (s_Instance == null)
			{
				GameObject go = new GameObject("AnimationCulling");
				s_Instance = go.AddComponent<AnimationCulling>();
				ToolKit.DontDestroyOnLoad(go);
			}
			return s_Instance;
		}
	}

	public int Count
	{
		get { return animations.Count; }
	}

	public void Add(Animation anim)
	{
		if (anim != null && !animations.Contains(anim))
			animations.Add(anim);
	}

	public void Remove(Animation anim)
	{
		animations.Remove(anim);
	}

	void Update()
	{
		sinceCheck += Time.deltaTime;
		if (sinceCheck < checkInterval)
			return;
		sinceCheck = 0f;

		Camera cam = Camera.main;
		if (cam == null)
			return;

		for (int i = animations.Count - 1; i >= 0; i--)
		{
			Animation anim = animations[i];
			if (anim == null)
			{
				animations.RemoveAt(i);
				continue;
			}
			anim.enabled = IsOnScreen(cam, anim.transform.position);
		}
	}

	private bool IsOnScreen(Camera cam, Vector3 worldPosition)
	{
		Vector3 p = cam.WorldToScreenPoint(worldPosition);
		if (p.z < 0f)
			return false;

		float mx = Screen.width * screenMargin;
		float my = Screen.height * screenMargin;
		return p.x >= -mx && p.x <= Screen.width + mx && p.y >= -my && p.y <= Screen.height + my;
	}

	void OnDestroy()
	{
		if (s_Instance == this)
			s_Instance = null;
	}
}
