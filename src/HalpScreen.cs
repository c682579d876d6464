/*
 * Shows one texture from pages at a time, cycling with wraparound both ways. NextPage and PrevPage
 * move the index, swap the texture when the array is non-empty, then set the title from the index.
 */
using UnityEngine;

public class HalpScreen : MonoBehaviour 
{
	public UILabel Title;

	public Texture[] pages;
	
	private int pageIdx;

	public UITexture currentPage;
	
	// Use this for initialization
	void Start () 
	{
		pageIdx = 0;
		
		if(pages.Length > 0)
		{
			currentPage.mainTexture = pages[pageIdx];
		}
		
		RefreshTitle();
	}
	
	public void NextPage() 
	{
		pageIdx++;
		
		// Wraps past the last page back to the first. With an empty array the index lands on 0 and
		// the guard below skips the texture.
		if(pageIdx >= pages.Length)
		{
			pageIdx = 0;
		}
		
		if(pageIdx < pages.Length) 
		{
			currentPage.mainTexture = pages[pageIdx];
		}
		
		RefreshTitle();
	}
	
	public void PrevPage() 
	{
		pageIdx--;
		
		if(pageIdx < 0)
		{
			pageIdx = pages.Length - 1;
		}
		
		if(pageIdx >= 0) 
		{
			currentPage.mainTexture = pages[pageIdx];
		}
		
		RefreshTitle();
	}
	
	private void RefreshTitle()
	{
		if(Title != null)
		{
			// Only indices 0 to 2 have titles; on any later page the label keeps its previous
			// text.
			switch(pageIdx)
			{
				case 0: Title.text = Language.Get("HELPSCREEN_TITLE_UNITS", "Buildings");
					break;
				case 1: Title.text = Language.Get("HELPSCREEN_TITLE_TOWERS", "Buildings");
					break;
				case 2: Title.text = Language.Get("HELPSCREEN_TITLE_BUILDINGS", "Buildings");
					break;
			}
		}
	}
}
