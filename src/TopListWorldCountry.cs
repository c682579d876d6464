/*
 * Init clears the rows made earlier, shows the panel and builds one row per country entry, filling
 * the child labels Rank, Name and Notoriety and the Flag sprite. It then lays out the grid and
 * scrolls back to the start.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Country top list: a row per country in the list's order with its rank, flag, name and
/// notoriety.
/// </summary>
public class TopListWorldCountry : MonoBehaviour
{
	public UIGrid grid;
	public GameObject rowPrefab;
	public UIScrollView scrollView;

	private List<GameObject> _rows = new List<GameObject>();

	public void Init(List<TopLists.PlayerData> entries)
	{
		DestroyList();
		gameObject.SetActive(true);
		// A null list leaves the panel shown but empty.
		if (entries == null)
		{
			return;
		}
		GameObject parent = grid != null ? grid.gameObject : gameObject;
		for (int i = 0; i < entries.Count; i++)
		{
			TopLists.PlayerData entry = entries[i];
			// Null entries and entries with no country are skipped, but they still use up their
			// index.
			if (entry == null || entry.Country == COUNTRY.NONE)
			{
				continue;
			}
			GameObject row = rowPrefab != null ? NGUITools.AddChild(parent, rowPrefab) : NGUITools.AddChild(parent);
			// The zero-padded index (7 becomes 007) keeps the names in list order when they are
			// sorted as text.
			row.name = i.ToString("000");
			// The rank shown is the entry's own value, not its position in the list.
			SetLabel(row, "Rank", entry.rank.ToString());
			SetLabel(row, "Name", Language.Get(entry.Country.ToString(), "CountryBuffs"));
			SetLabel(row, "Notoriety", NumberFormat.ToThousandFormat(entry.notoriety));
			Transform flag = row.transform.FindChild("Flag");
			UISprite flagSprite = flag != null ? flag.GetComponent<UISprite>() : null;
			if (flagSprite)
			{
				flagSprite.spriteName = CountryBuffPanel.GetFlagSprite(entry.Country);
			}
			_rows.Add(row);
		}
		if (grid)
		{
			grid.Reposition();
		}
		if (scrollView)
		{
			scrollView.ResetPosition();
		}
	}

	public void DestroyList()
	{
		for (int i = 0; i < _rows.Count; i++)
		{
			if (_rows[i] != null)
			{
				Destroy(_rows[i]);
			}
		}
		_rows.Clear();
	}

	private static void SetLabel(GameObject row, string child, string text)
	{
		// A missing child or label is ignored, so a prefab without one of these fields still
		// works.
		Transform t = row.transform.FindChild(child);
		UILabel label = t != null ? t.GetComponent<UILabel>() : null;
		if (label)
		{
			label.text = text;
		}
	}
}
