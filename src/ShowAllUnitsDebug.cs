/*
 * Debug helper that, on its first click, spawns every listed unit type once as human and once as
 * alien, laid out in a world-space grid.
 */
using UnityEngine;

public class ShowAllUnitsDebug : MonoBehaviour
{
	/// <summary>
	/// Set on the first click; later clicks return at once, so each component spawns the grid only
	/// once.
	/// </summary>
	bool hasShown = false;

	public void OnClick()
	{
		// Don't double-click (has to figure out some other way - part of the test)
		if(hasShown)
		{
			return;
		}
		hasShown = true;

		UnitManager uMan = UnitManager.Instance;
		if(uMan == null)
			return;

		// Units step 4 along x from -15. Once x reaches 20 it wraps to -15 and z drops by 6, so
		// each row holds nine units (x = -15 through 17).
		float xOffset = 4f;
		float lineLeft = -15f;
		float lineRight = 20f;
		float rowUp = -6f;
		float depth = 35f;
		Vector3 location = new Vector3(lineLeft, 10f, depth);

		UnitTypes[] unitTypes =
		{
			UnitTypes.SCALLYWAG,
			UnitTypes.SCOUNDRELL,
			UnitTypes.CLUBBER,
			UnitTypes.CRAZY_CANNONEER,
			UnitTypes.LEADER_WALKER_LE_PLANC,
			UnitTypes.LEADER_CAPTAIN_JACK_BARREL,
			UnitTypes.LEADER_BREWMASTER_BOB,
			UnitTypes.LEADER_MADAME_JUJU,
			UnitTypes.LEADER_MAXWELL,
			UnitTypes.CANNON_UNIT,
			UnitTypes.ZEPPELIN,
			UnitTypes.SAPPER,
			UnitTypes.FIRST_MAID,
			UnitTypes.CALICO_KONG,
		};

		GameObject prefab;
		bool isAlien = false;
		// Pass 0 spawns the human variants and pass 1 the aliens; location is not reset, so the
		// aliens continue the humans' grid.
		for(int alien = 0; alien < 2; alien++)
		{
			if(alien > 0)
				isAlien = true;

			for(int i = 0; i < unitTypes.Length; ++i) {

				prefab = uMan.GetPrefabForUnitType(unitTypes[i], isAlien) as GameObject;
				if(prefab == null)
				{
					Debug.LogError("Could load prefab for unit " + (isAlien ? "Alien " : "Human ") + unitTypes[i].ToString());
					continue;
				}

				prefab = (GameObject)Instantiate(prefab);
				if(prefab == null)
					continue;

				Transform unitTform = prefab.GetComponent<Transform>();
				unitTform.position = location;

				location.x += xOffset;

				if(location.x >= lineRight)
				{
					location.x = lineLeft;
					location.z += rowUp;
				}
			}
		}

	}


}
