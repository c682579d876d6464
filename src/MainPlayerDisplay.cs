/*
 * Shows the viewer's name and brawl points, and activates only the trophy whose index equals
 * GameManager's LeagueLevel.
 */
using UnityEngine;


public class MainPlayerDisplay : MonoBehaviour
{
    public UILabel _playerName;
    public UILabel _brawlPoints;
    public UISprite _background;
    public UISprite[] _trophy;

    public bool _displayCombat;



    public void ShowTrophy(int league)
    {
        for (int i = 0; i < _trophy.Length; i++)
                NGUITools.SetActive(_trophy[i].gameObject, (GameManager.Instance.LeagueLevel == i));
    }
}
