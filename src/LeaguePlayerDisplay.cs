/*
 * Holds the widgets of one league ranking row; its one method, ShowPlayerInfo, shows a fixed
 * not-available message through GUIManager's important-message dialog.
 */
using UnityEngine;

public class LeaguePlayerDisplay : MonoBehaviour 
{
  public UILabel _rankNumber;
  public UILabel _playerName;
  public UILabel _brawlPoints;
  public UISprite _upArrow;
  public UISprite _downArrow;
  public UISprite _background;
  public UISprite _firstPlace;
  public UISprite _secondPlace;
  public UISprite _thirdPlace;
  public bool _displayCombat;
  public LoadFriendStronghold _fightPlayer;

  public void ShowPlayerInfo()
  {
    string msg = "Not available yet!";
    GUIManager.Instance.ShowImportantMessage(msg, ShowMeHowManager.ShowMeHow.NONE, eBuildingType.NONE);
  }
}
