using UnityEngine;

/// <summary>
/// Plays named clips of the HUD layer's Animation (e.g. "Stronghold_Carpenters_Busy") and falls
/// back to IdleAnim when a clip ends.
/// </summary>
public class HudAnimations : MonoBehaviour
{
	public string IdleAnim = string.Empty;

	private Animation _anim;

	void Awake()
	{
		_anim = GetComponent<Animation>();
	}

	public void PlayAnimation(string animationName)
	{
		if (string.IsNullOrEmpty(animationName))
		{
			return;
		}
		if (_anim == null)
		{
			_anim = GetComponent<Animation>();
		}
		if (_anim == null || _anim.GetClip(animationName) == null)
		{
			return;
		}
		_anim.Play(animationName);
		if (!string.IsNullOrEmpty(IdleAnim) && animationName != IdleAnim && _anim.GetClip(IdleAnim) != null)
		{
			_anim.CrossFadeQueued(IdleAnim);
		}
	}
}
