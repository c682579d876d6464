using UnityEngine;

/// <summary>
/// Random opponent window of the battle menu; _opponentInfo is the part describing the opponent
/// found (its base, loot and gift option).
/// </summary>
public class RandomBattleMenu : MonoBehaviour
{
	public GameObject _opponentInfo;
}
