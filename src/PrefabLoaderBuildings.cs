/*
 * Building variant of PrefabLoader: once any LevelLoader is done, it points PrefabLocation at the
 * faction's folder and loads the prefab under the shared batcher without destroying itself. It
 * then stamps level and merged on the new Building and destroys its own object. Its own static
 * counter fires BuildingManager.onBuildingsLoaded(true) after the last one.
 */
using UnityEngine;
using System.Collections;
using DeltaDNA;

public class PrefabLoaderBuildings : PrefabLoader
{
		public int level;
		private static int AmountOfBuildingBatchers = -1;

		protected override void Start ()
		{
				StartCoroutine (Init ());			
		}

		private IEnumerator Init ()
		{

				if (LevelLoader.instance != null) {
						while (!LevelLoader.instance.done) {
								yield return null;
						}						
				}				
				yield return null;
				if (Singleton<GameManager>.Instance.Faction == Faction.ALIENS) {
						// "Slots/Tower" becomes "Slots/Aliens/Tower_alien" for aliens and
						// "Slots/Humans/Tower" otherwise.
						PrefabLocation = PrefabLocation.Replace ("Slots/", "Slots/Aliens/");
						PrefabLocation += "_alien";
				} else {
						PrefabLocation = PrefabLocation.Replace ("Slots/", "Slots/Humans/");
				}

				yield return StartCoroutine (Optimize (true, false));

				if (AmountOfBuildingBatchers == -1) {
						AmountOfBuildingBatchers = FindObjectsOfType <PrefabLoaderBuildings> ().Length - 1;
				}

				--AmountOfBuildingBatchers;
				if (createdObject != null) {
						Building ai = createdObject.GetComponent<Building> ();
						if (ai) {
								ai.evilLevel = level;
								ai.merged = true;
						}
				}
								
				if (AmountOfBuildingBatchers < 0 && BuildingManager.onBuildingsLoaded != null) {
						BuildingManager.onBuildingsLoaded (true);
				}

				Destroy (gameObject);
		}
}
