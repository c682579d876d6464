/*
 * Keeps one row per general quest of MissionManager under the grid, and other code reaches it
 * through the static Instance while this object lives. RefreshQuest destroys every row it made and
 * creates them again, while RemoveQuestItem drops a single row. Both finish by asking the grid to
 * lay out again.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Missions panel list: a row per current general quest of MissionManager. RefreshQuest rebuilds
/// the rows from the quests; RemoveQuestItem takes a collected quest's row out.
/// </summary>
public class RecommendationUI : MonoBehaviour
{
	public static RecommendationUI Instance;

	public UIGrid grid;
	public GameObject questItemPrefab;

	private List<DailyMissionItem> _items = new List<DailyMissionItem>();

	void Awake()
	{
		Instance = this;
	}

	void OnDestroy()
	{
		// Clears the static slot only when no newer instance has taken it.
		if (Instance == this)
		{
			Instance = null;
		}
	}

	void Start()
	{
		RefreshQuest();
	}

	public void RefreshQuest()
	{
		// Without the manager or the prefab nothing changes, and the existing rows stay as they
		// are.
		if (MissionManager.Instance == null || questItemPrefab == null)
		{
			return;
		}
		for (int i = 0; i < _items.Count; i++)
		{
			if (_items[i] != null)
			{
				Destroy(_items[i].gameObject);
			}
		}
		_items.Clear();

		GameObject parent = grid != null ? grid.gameObject : gameObject;
		List<BaseQuest> quests = MissionManager.Instance.CurrentGeneralQuests;
		for (int i = 0; quests != null && i < quests.Count; i++)
		{
			GameObject row = NGUITools.AddChild(parent, questItemPrefab);
			DailyMissionItem item = row.GetComponent<DailyMissionItem>();
			// A row whose prefab lacks DailyMissionItem is destroyed and never added to _items.
			if (item == null)
			{
				Destroy(row);
				continue;
			}
			item.questCategory = MissionManager.QuestCategory.GENERAL;
			item.InitRegular(quests[i]);
			_items.Add(item);
		}
		Reposition();
	}

	public void RemoveQuestItem(GameObject row, DailyMissionItem item)
	{
		_items.Remove(item);
		if (row != null)
		{
			Destroy(row);
		}
		Reposition();
	}

	private void Reposition()
	{
		if (grid)
		{
			// Sets NGUI's flag so the grid lays out on its next update rather than at once.
			grid.repositionNow = true;
		}
	}
}
