using UnityEngine;

/// <summary>
/// Singleton is a concept which guarantees that there is only one instance of the chosen class in the application’s running lifetime. 
/// </summary>
public class SimpleSingleton<T> : MonoBehaviour where T: MonoBehaviour
{
	private static T m_instance;

	/// <summary>
	/// Uses an existing instance in the scene, or creates a persistent host object on first access if none exists.
	/// </summary>
	public static T Instance
	{
		get
		{
			if (SimpleSingleton<T>.m_instance == null)
			{
				SimpleSingleton<T>.m_instance = FindObjectOfType<T>();
			}
			if (SimpleSingleton<T>.m_instance == null)
			{
				var go = new GameObject();
				SimpleSingleton<T>.m_instance = go.AddComponent<T>();
				go.name = "[Singleton] " + typeof(T).ToString();
				DontDestroyOnLoad(go);
			}
			return SimpleSingleton<T>.m_instance;
		}
	}

	private void OnApplicationQuit()
	{
		// Clearing on quit stops access during shutdown from building a new instance.
		SimpleSingleton<T>.m_instance = null;
		Destroy(this);
	}
}
