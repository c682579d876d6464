/*
 * Label that shows, every frame, how many units a building is training and, while any are queued,
 * the total seconds left. Awake clears the text, and nothing more is shown until SetBuilding
 * supplies a building.
 */
using UnityEngine;

public class TrainingLabel : MonoBehaviour {

	private UILabel thisLabel;
	private Building building;
	
	void Awake(){
		
		if(gameObject != null && gameObject.GetComponent<UILabel>() != null){
			thisLabel = gameObject.GetComponent<UILabel>();
			thisLabel.text = string.Empty;
		}else{
			Debug.LogWarning("UNIT HIRE TECH BROKE THIS");
		}
		
	}
	
	void Update () {
	
		if(thisLabel != null && building != null){
			
			int queueCount = building.Data.GetUnitQueueCount();
			thisLabel.text = "Units in training: "+queueCount+" ";
			
			if(queueCount > 0){
				// TotalSeconds covers the whole TimeSpan, so 1 min 5 s shows as 65.
				thisLabel.text += " time left: "+(int)building.Data.GetTotalQueueTimeLeft(false).TotalSeconds;
			}
			
		}
	}
	
	public void SetBuilding(Building _building){
		building = _building;
	}
}
