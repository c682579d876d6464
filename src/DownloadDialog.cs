/*
 * Runs a modal window that downloads a set of asset bundle requests. Callers register requests
 * with AddRequest before Start runs. Start resets the UI and calls StartDownload, which issues
 * each load and starts a coroutine that polls progress every frame. When everything is cached, the
 * coroutine destroys the requests, swaps the button colours and shows full progress, after which
 * OK closes the window. Before that, Cancel aborts the downloads and closes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DownloadDialog : MonoBehaviour
{
	public static DownloadDialog instance;
	
	public UISprite okButtonSprite;			// Reference to the OK button
	public UISprite cancelButtonSprite;		// Reference to the Cancel button
	public UISprite progressBar;			// Progress bar graphics
	public UILabel progressLabel;			// Progress label
	public UILabel descriptionLabel;		// Label hinting why you need to wait
	
	private float startTime;
	/// <summary>
	/// AddRequest ignores duplicates, and every loop over this list skips null entries.
	/// </summary>
	private List<AssetBundleRequest> requestList = new List<AssetBundleRequest>();

	public event Action<DownloadDialog> OnClose;

	public void AddRequest(AssetBundleRequest request)
	{
		if (!requestList.Contains(request))
			requestList.Add(request);
	}

	public float totalProgress		{ get; private set; }
	public bool isDone				{ get; private set; }

	void Awake()
	{
		instance = this;
		totalProgress = 0f;
		isDone = false;
	}

	void Start()
	{
		// Until the downloads finish, Cancel is drawn bright and OK dimmed; the coroutine reverses
		// this at the end.
		if (cancelButtonSprite)
			cancelButtonSprite.color = new Color(1f, 1f, 1f, 1f);

		if (okButtonSprite)
			okButtonSprite.color = new Color(0.25f, 0.25f, 0.25f, 1f);

		if (progressLabel != null)
			progressLabel.text = "0%";

		if (progressBar != null)
			progressBar.fillAmount = 0.0f;

		StartDownload();
	}

	private IEnumerator UpdateDownloadProgress()
	{
		while (!isDone)
		{
			// Each pass assumes it is finished; any request not yet cached clears the flag, so the
			// loop ends only on a pass where all requests are cached.
			isDone = true;

			float currentProgress = 0f;
			int downloadCount = 0;

			for (int i = 0; i < requestList.Count; i++)
			{
				AssetBundleRequest request = requestList[i];
				if (request == null) continue;

				if (!request.IsCached())
				{
					isDone = false;
					currentProgress += request.GetProgress();
				}
				else
				{
					++currentProgress;
				}
				++downloadCount;
			}

			if (downloadCount > 0)
			{
				// Averages over the non-null requests. One cached (1) and one at 0.5 give 0.75,
				// shown as (int)(0.75*99)=74% with the bar at 0.7425, so the display stays below
				// 100% until the loop exits.
				currentProgress = currentProgress / downloadCount;
				totalProgress = currentProgress;
			}
			else
			{
				totalProgress = 1f;
			}

			if (progressLabel != null)
                progressLabel.text = ((int)(totalProgress * 99f)) + "%";

			if (progressBar != null)
				progressBar.fillAmount = totalProgress * 0.99f;

			yield return null;
		}

		for (int i = 0; i < requestList.Count; i++)
		{
			AssetBundleRequest request = requestList[i];
			if (request == null) continue;
			Destroy(request);
		}
		requestList.Clear();

		float elapsed = Time.realtimeSinceStartup - startTime;
		Debug.Log("Download completed in " + elapsed + " seconds.");

		if (cancelButtonSprite)
			cancelButtonSprite.color = new Color(0.25f, 0.25f, 0.25f, 1f);

		if (okButtonSprite)
			okButtonSprite.color = new Color(1f, 1f, 1f, 1f);

		if (progressLabel != null)
			progressLabel.text = "100%";

		if (progressBar)
			progressBar.fillAmount = 1f;

		if (descriptionLabel)
			descriptionLabel.text = Language.Get("CDN_COMPLETED");

		yield return null;
	}
	
	public void OkClicked()
	{
		if (isDone)
		{
			Close();
		}
	}

	public void StartDownload()
	{
		// Once progress has reached 1, a repeat call closes the window instead of loading again.
		if (totalProgress == 1.0f)
		{
			Debug.Log("Download completed. Closing the window");
			Close();
			return;
		}

		startTime = Time.realtimeSinceStartup;

		// With no requests, no coroutine runs and isDone stays false.
		if (requestList.Count > 0)
		{
			Debug.Log("Starting to download " + requestList.Count + " asset bundles");

			for (int i = 0; i < requestList.Count; i++)
			{
				AssetBundleRequest request = requestList[i];
				if (request == null) continue;
				request.LoadBundleAsync();
			}

			StartCoroutine(UpdateDownloadProgress());
		}
	}
	
	public void CancelClicked()
	{
		if (isDone)
			return;

		Debug.Log("Cancelling downloads");

		for (int i = 0; i < requestList.Count; i++)
		{
			AssetBundleRequest request = requestList[i];
			if (request == null) continue;
			request.CancelDownload();
		}
		Close();
	}
	
	public void Close()
	{
		GUIManager.Instance._DownloadDialogOpen = false;

		if (OnClose != null)
			OnClose(this);

		// Clears the static reference only if no newer dialog has taken it.
		if (instance == this)
			instance = null;

		Destroy(gameObject);
	}
}
