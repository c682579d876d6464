using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Short white flash over a card: the flash sprite fades in and out, then the callback runs.
/// </summary>
public class FlashHighlight : MonoBehaviour
{
	public UISprite flashSprite;
	public float duration = 0.4f;

	public void Play(Action<GameObject> callback)
	{
		StartCoroutine(Flash(callback));
	}

	private IEnumerator Flash(Action<GameObject> callback)
	{
		float time = 0f;
		while (time < duration)
		{
			if (flashSprite)
			{
				// Up to full at half time, then back down.
				flashSprite.alpha = 1f - Mathf.Abs(time / duration * 2f - 1f);
			}
			yield return null;
			time += Time.deltaTime;
		}
		if (flashSprite)
		{
			flashSprite.alpha = 0f;
		}
		if (callback != null)
		{
			callback(gameObject);
		}
	}
}
