/*
 * On click, immediately destroys the object two levels above this one.
 */
using System;
using UnityEngine;

public class NoPlayerAvailableButton : MonoBehaviour
{
	private void OnClick()
	{
		UnityEngine.Object.DestroyImmediate(base.transform.parent.parent.gameObject);
	}
}
