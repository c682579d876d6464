/*
 * Asks GUIManager for a training bar, resets its ConstructionBar and points any child finish
 * handler at the building. A bar without ConstructionBar is destroyed.
 */
using UnityEngine;

public class ConsumableActionBar : BaseBar
{
		public ConsumableActionBar (Building building) : base (building)
		{
				if (GUIManager.Instance != null) {
						bar = GUIManager.Instance.AddTrainingBar ();
						if (bar != null && bar.gameObject != null) {
								barScript = bar.gameObject.GetComponent<ConstructionBar> ();
				
								if (barScript != null) {
										barScript.Reset ();
					
										ConstructionBarFinish constructionBarFinish = barScript.gameObject.GetComponentInChildren<ConstructionBarFinish> ();
										if (constructionBarFinish) {
												constructionBarFinish._building = building;
										}
								} else {
										GameObject.Destroy (bar.gameObject);
								}
						}
				}
		}
}
