using UnityEngine;

/// <summary>
/// Keeps its object across scene loads. On a restart GameManager finds every one of these, sends
/// OnApplicationRestart to it and destroys its object.
/// </summary>
public class DontDestroyOnLoad : MonoBehaviour
{
	void Awake()
	{
		Object.DontDestroyOnLoad(gameObject);
	}
}
