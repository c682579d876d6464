/*
 * Swaps a placeholder object for an instance of the prefab at PrefabLocation, taken from the
 * project's Resources cache or else from the loaded "buildings" asset bundle. Start counts every
 * PrefabLoader once into the shared AmountOfBatchers and runs Optimize. Optimize waits for any
 * LevelLoader to finish, decrements that counter, instantiates the prefab under one shared "Static
 * Batcher" object or under itself, and marks the instance static.
 */
using UnityEngine;
using System.Collections;

public class PrefabLoader : MonoBehaviour
{		
		public static GameObject parent = null;
		public string PrefabLocation = string.Empty;
		/// <summary>
		/// -1 means not yet counted; 3 loaders set it to 2 and their decrements reach 1, 0, -1, so
		/// only the last sees a negative value and batches.
		/// </summary>
		public static int AmountOfBatchers = -1;
		protected GameObject createdObject;
		private bool bOptimized = false;

		public IEnumerator Optimize (bool reparent = true, bool destroy = true)
		{
				if (bOptimized) {
						yield break; 
				}
				bOptimized = true;
				if (LevelLoader.instance != null) {
						while (!LevelLoader.instance.done) {
								yield return null;
						}						
				}
				yield return null;

				--AmountOfBatchers;
				if (!string.IsNullOrEmpty (PrefabLocation)) {
						GameObject res = Resources.Load (PrefabLocation) as GameObject;
						if (!res) {
								string bundleName = "buildings";
								AssetBundle bundle;
								if (AssetBundleRequest.allLoadedBundles.TryGetValue (bundleName, out bundle)) {
										string prefabName = ("assets/prefabs/" + PrefabLocation).ToLower () + ".prefab";
										res = bundle.LoadAsset<GameObject> (prefabName);
								}
						}
						if (res) {
								createdObject = Instantiate (res, transform.position, transform.rotation) as GameObject;
								createdObject.transform.localScale = transform.localScale;
								if (parent == null) {
										if (reparent) {
												parent = new GameObject ("Static Batcher");
										}
								}
								if (createdObject) {
										if (reparent) {
												createdObject.transform.parent = parent.transform;
										} else {
												createdObject.transform.parent = transform;
										}
										
										createdObject.isStatic = true;
								}
						
										
								if (AmountOfBatchers < 0 && LevelLoader.instance == null) {
										StaticBatchingUtility.Combine (parent);
								}
								// A reparented instance is independent, so the whole placeholder
								// goes; otherwise only this component is destroyed, since the
								// instance is its child.
								if (destroy) {
										if (reparent) {
												Destroy (gameObject);
										} else {
												Destroy (this);
										}
								}
						}
				}
		}

		protected virtual void Start ()
		{
				if (AmountOfBatchers == -1) {
						AmountOfBatchers = FindObjectsOfType <PrefabLoader> ().Length - 1;
				}

				StartCoroutine (Optimize (LevelLoader.instance == null));
		}
}
