/*
 * Builds one sprite per page under the grid, or under this object when no grid is set, and marks
 * the current page. InitBullets must run before SetPage, since SetPage only restyles the dots
 * InitBullets made.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Row of dots under a paged list, one per page; the current page's dot uses the selected sprite.
/// </summary>
public class PageBullets : MonoBehaviour
{
	public GameObject bulletPrefab;
	public UIGrid grid;
	public string normalSprite = "page_bullet";
	public string selectedSprite = "page_bullet_selected";

	private List<UISprite> _bullets = new List<UISprite>();

	/// <summary>
	/// Old dots are destroyed and forgotten first, so a second call with a new page count replaces
	/// the row instead of adding to it.
	/// </summary>
	public void InitBullets(int pageCount, int currentPage)
	{
		for (int i = 0; i < _bullets.Count; i++)
		{
			if (_bullets[i] != null)
			{
				Destroy(_bullets[i].gameObject);
			}
		}
		_bullets.Clear();

		GameObject parent = grid != null ? grid.gameObject : gameObject;
		for (int i = 0; i < pageCount; i++)
		{
			// Without a prefab an empty child is made, and it gets a bare UISprite below.
			GameObject bullet = bulletPrefab != null ? NGUITools.AddChild(parent, bulletPrefab) : NGUITools.AddChild(parent);
			bullet.name = "Bullet" + i;
			UISprite sprite = bullet.GetComponent<UISprite>();
			if (sprite == null)
			{
				sprite = bullet.AddComponent<UISprite>();
			}
			_bullets.Add(sprite);
		}
		if (grid)
		{
			grid.Reposition();
		}
		SetPage(currentPage);
	}

	/// <summary>
	/// A page outside 0..count-1 selects no dot: SetPage(5) with 3 dots leaves all three on the
	/// normal sprite.
	/// </summary>
	public void SetPage(int page)
	{
		for (int i = 0; i < _bullets.Count; i++)
		{
			if (_bullets[i] != null)
			{
				_bullets[i].spriteName = i == page ? selectedSprite : normalSprite;
			}
		}
	}
}
