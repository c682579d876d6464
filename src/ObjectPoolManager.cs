using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Reuses instances of prefabs: a destroyed pooled object is deactivated and handed out again by
/// the next CreatePooled of the same prefab.
/// </summary>
public static class ObjectPoolManager
{
	private static Dictionary<Object, Stack<GameObject>> pools = new Dictionary<Object, Stack<GameObject>>();
	private static Dictionary<GameObject, Object> sourceOf = new Dictionary<GameObject, Object>();

	public static GameObject CreatePooled(Object prefab, Vector3 position, Quaternion rotation)
	{
		if (prefab == null)
			return null;

		GameObject go = null;
		Stack<GameObject> pool;
		if (pools.TryGetValue(prefab, out pool))
		{
			while (pool.Count > 0 && go == null)
				go = pool.Pop();
		}

		if (go == null)
		{
			go = Object.Instantiate(prefab, position, rotation) as GameObject;
			if (go == null)
				return null;
			sourceOf[go] = prefab;
		}
		else
		{
			go.transform.position = position;
			go.transform.rotation = rotation;
			go.SetActive(true);
		}

		return go;
	}

	/// <summary>
	/// Spawns a particle scaled by the given factor that goes back to the pool after duration seconds.
	/// </summary>
	public static GameObject CreatePooledParticle(GameObject prefab, Vector3 position, Quaternion rotation, float scale, float duration)
	{
		GameObject go = CreatePooled(prefab, position, rotation);
		if (go == null)
			return null;

		go.transform.localScale = Vector3.one * scale;
		PooledLifetime life = go.GetComponent<PooledLifetime>();
		if (life == null)
			life = go.AddComponent<PooledLifetime>();
		life.Begin(duration);
		return go;
	}

	/// <summary>
	/// Objects that did not come from a pool are destroyed outright.
	/// </summary>
	public static void DestroyPooled(GameObject go)
	{
		if (go == null)
			return;

		Object prefab;
		if (!sourceOf.TryGetValue(go, out prefab))
		{
			Object.Destroy(go);
			return;
		}

		go.SetActive(false);
		Stack<GameObject> pool;
		if (!pools.TryGetValue(prefab, out pool))
		{
			pool = new Stack<GameObject>();
			pools[prefab] = pool;
		}
		if (!pool.Contains(go))
			pool.Push(go);
	}

	/// <summary>
	/// Returns a pooled object after its time is up.
	/// </summary>
	public class PooledLifetime : MonoBehaviour
	{
		private float timeLeft;

		public void Begin(float duration)
		{
			timeLeft = duration;
		}

		void Update()
		{
			timeLeft -= Time.deltaTime;
			if (timeLeft <= 0f)
				DestroyPooled(gameObject);
		}
	}
}
