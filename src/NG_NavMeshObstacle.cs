/*
 * Fits a NavMeshObstacle to a building's AI collider and switches it off on level types listed in
 * ObstacleMasking, turning it back on when GameManager raises onChangedFromVisitToAttack. Start
 * runs Init as a coroutine, which waits frame by frame, first for the building's level model and
 * then for GameManager's current level, before acting. Init subscribes to the static event and
 * OnDestroy unsubscribes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DeltaDNA;

public class NG_NavMeshObstacle : MonoBehaviour {
		[Tooltip("Disable obstacles on these levels")]
		public List<LevelType> ObstacleMasking;
		private NavMeshObstacle obstacle;
		[Tooltip("Calculate obstace scale from the collider")]
		public bool ScaleFromCollider = true;

		void Start () {
				StartCoroutine (Init ());
		}

		IEnumerator Init () {
				if (!obstacle) {
						obstacle = GetComponent<NavMeshObstacle> ();
				}

				// With no obstacle, Init stops here before subscribing to the attack event.
				if (!obstacle) {
						yield break;
				}

				OffMeshLink oml = GetComponent<OffMeshLink> ();
				if (oml) {
						obstacle.carving = true;
				}

				GameManager.onChangedFromVisitToAttack += AttackStarted;

				if (ScaleFromCollider) {
						Building building = GetComponent<Building> ();

						// Stopping here also skips the level-type masking below, so the obstacle
						// stays enabled.
						if (!building) {
								yield break;
						}

						while (!building.LevelModelLoaded) {
								yield return null;
						}

						Collider coll = building.AiCollider;
						Collider baseColl = building.cachedCollider;
						if (coll) {
								Vector3 scale = coll.transform.localScale;
								// Smaller horizontal half-extent of the base collider less 0.5;
								// extents of 3 and 2 give 1.5.
								float maxRadius = Mathf.Min (baseColl.bounds.extents.x, baseColl.bounds.extents.z) - 0.5f;
								CapsuleCollider capsule = coll as CapsuleCollider;
								if (capsule) {
										obstacle.shape = NavMeshObstacleShape.Capsule;
										obstacle.height = capsule.height * scale.y;
										if (BuildingManager.IsWallCorner (building.buildingType)) {
												obstacle.radius = maxRadius;
										} else {
												// Scaled capsule radius less 0.6, capped at 80% of
												// maxRadius and floored at 0.25: radius 1, scale 2
												// and maxRadius 1.5 give min(1.4, 1.2) = 1.2.
												obstacle.radius = Mathf.Max (Mathf.Min (capsule.radius * Mathf.Max (scale.x, scale.z) - 0.6f, maxRadius * 0.8f), 0.25f);
										}
										obstacle.center = Vector3.Scale (capsule.center, scale);
								} else {
										BoxCollider box = coll as BoxCollider;
										if (box) {
												// Obstacle in nav mesh
												obstacle.shape = NavMeshObstacleShape.Box;
												obstacle.center = Vector3.Scale (box.center, scale);
												obstacle.size = Vector3.Scale (box.size, scale);
										}
								}
						}
				}

				while (Singleton<GameManager>.Instance == null || Singleton<GameManager>.Instance.CurrentLevel == null) {
						yield return null;
				}

				if (ObstacleMasking != null && ObstacleMasking.Contains (Singleton<GameManager>.Instance.CurrentLevel.LevelType)) {
						obstacle.enabled = false;
				}

		}

		void OnDestroy () {
				GameManager.onChangedFromVisitToAttack -= AttackStarted;
		}

		void AttackStarted () {
				EnableObstacle ();
		}

		public void EnableObstacle () {
				if (obstacle) {
						obstacle.enabled = true;
				}
		}

		public void DisableObstacle () {
				if (obstacle) {
						obstacle.enabled = false;
				}
		}
}
