/*
 * Holds a troop label and icon assigned in the inspector.
 */
using UnityEngine;

public class CombatTroopDisplay : MonoBehaviour
{
		public UILabel _label;
		public UISprite _icon;	
}
