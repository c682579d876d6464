/*
 * Holds the widget references for one row of the battle log. The fields are filled in the editor
 * and the class has no logic of its own.
 */
using UnityEngine;

public class BattleLogItem : MonoBehaviour
{
	public GameObject _replayButton;

	public GameObject _attackButton;

	public GameObject _survivors;

	public GameObject _leader;

	public GameObject _leaderText;

	public UILabel _name;

	public UILabel _level;

	public UILabel _result;

	public UILabel _percentage;

	public UILabel _notoriety;

	public UILabel _goldAmount;

	public UILabel _rumAmount;

	public UILabel _attackTime;

	public UISprite _background;
}
