using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Faction top list: the notoriety of humans and aliens summed from the list, each faction's share
/// of the whole shown as a bar.
/// </summary>
public class TopListWorldMap : MonoBehaviour
{
	public UILabel humansLabel;
	public UILabel aliensLabel;
	public UIProgressBar shareBar;

	public void Init(List<TopLists.PlayerData> entries)
	{
		long humans = 0;
		long aliens = 0;
		if (entries != null)
		{
			for (int i = 0; i < entries.Count; i++)
			{
				if (entries[i] == null)
				{
					continue;
				}
				if (entries[i].Faction == Faction.ALIENS)
				{
					aliens += entries[i].notoriety;
				}
				else
				{
					humans += entries[i].notoriety;
				}
			}
		}
		if (humansLabel)
		{
			humansLabel.text = NumberFormat.ToThousandFormat((int)humans);
		}
		if (aliensLabel)
		{
			aliensLabel.text = NumberFormat.ToThousandFormat((int)aliens);
		}
		if (shareBar)
		{
			long total = humans + aliens;
			shareBar.value = total > 0 ? (float)humans / total : 0.5f;
		}
		gameObject.SetActive(true);
	}
}
