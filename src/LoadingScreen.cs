using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Full screen shown while a scene and its data load. Loading steps are named tasks with a weight:
/// Begin starts one, Finish ends it, TrackNetworkRequest ends it when the request has left the
/// network queue. The bar and the "Loading" label show the finished share of all weights.
/// </summary>
public class LoadingScreen : MonoBehaviour
{
	public static LoadingScreen instance;

	public UIProgressBar progressBar;
	public UILabel loadingLabel;

	private class Task
	{
		public float weight;
		public bool done;
		public int requestId = -1;
	}

	private Dictionary<string, Task> _tasks = new Dictionary<string, Task>();
	private Transform _transform;

	public Transform cachedTransform
	{
		get
		{
			if (_transform == null)
			{
				_transform = transform;
			}
			return _transform;
		}
	}

	void Awake()
	{
		instance = this;
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	/// <summary>
	/// Showing starts a new count of tasks; hiding leaves the screen's object inactive.
	/// </summary>
	public void Show(bool show)
	{
		if (show)
		{
			_tasks.Clear();
			UpdateProgress();
		}
		NGUITools.SetActive(gameObject, show);
	}

	public void Begin(string task, float weight)
	{
		Task t;
		if (!_tasks.TryGetValue(task, out t))
		{
			t = new Task();
			_tasks.Add(task, t);
		}
		t.weight = Mathf.Max(0f, weight);
		t.done = false;
		t.requestId = -1;
		UpdateProgress();
	}

	public void Finish(string task)
	{
		Task t;
		if (!_tasks.TryGetValue(task, out t))
		{
			t = new Task();
			t.weight = 1f;
			_tasks.Add(task, t);
		}
		t.done = true;
		UpdateProgress();
	}

	/// <summary>
	/// An id below zero means nothing was sent, so the task counts as finished at once.
	/// </summary>
	public void TrackNetworkRequest(string task, int requestId, float weight = 1f)
	{
		Begin(task, weight);
		if (requestId < 0)
		{
			Finish(task);
			return;
		}
		_tasks[task].requestId = requestId;
	}

	/// <summary>
	/// Finished share of all task weights, 1 when there are none.
	/// </summary>
	internal float Progress
	{
		get
		{
			float total = 0f;
			float done = 0f;
			foreach (Task t in _tasks.Values)
			{
				total += t.weight;
				if (t.done)
				{
					done += t.weight;
				}
			}
			return total > 0f ? done / total : 1f;
		}
	}

	void Update()
	{
		if (NetworkManager.Instance == null)
		{
			return;
		}
		bool changed = false;
		foreach (Task t in _tasks.Values)
		{
			if (!t.done && t.requestId >= 0 && NetworkManager.Instance.GetRequest(t.requestId) == null)
			{
				t.done = true;
				changed = true;
			}
		}
		if (changed)
		{
			UpdateProgress();
		}
	}

	private void UpdateProgress()
	{
		float progress = Progress;
		if (progressBar)
		{
			progressBar.value = progress;
		}
		if (loadingLabel == null)
		{
			Transform child = cachedTransform.FindChild("Loading");
			if (child)
			{
				loadingLabel = child.GetComponent<UILabel>();
			}
		}
		if (loadingLabel && gameObject.activeSelf)
		{
			loadingLabel.text = Mathf.RoundToInt(progress * 100f) + "%";
		}
	}
}
