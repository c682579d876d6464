using UnityEngine;

/// <summary>
/// Animator-driven window animation: plays OpenAnim when shown, and on PlayCloseAnimation plays
/// CloseAnim and destroys the window once it has run. Buttons use ButtonReleaseAnim to reset.
/// </summary>
public class AwesomeGUIAnimations : MonoBehaviour
{
	public string OpenAnim = "Open";
	public string CloseAnim = "Close";
	public string ButtonReleaseAnim = "Release";
	public float CloseDuration = 0.3f;

	private bool _closing;

	void OnEnable()
	{
		_closing = false;
		Animator animator = GetComponent<Animator>();
		if (animator && !string.IsNullOrEmpty(OpenAnim))
		{
			animator.Play(OpenAnim);
		}
	}

	public void PlayCloseAnimation()
	{
		if (_closing)
		{
			return;
		}
		_closing = true;
		Animator animator = GetComponent<Animator>();
		if (animator && !string.IsNullOrEmpty(CloseAnim))
		{
			animator.Play(CloseAnim);
			Destroy(gameObject, CloseDuration);
		}
		else
		{
			Destroy(gameObject);
		}
	}
}
