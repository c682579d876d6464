/*
 * Swaps the normal sprites of the ON and OFF buttons so only the selected one uses the CTA sprite.
 */
using UnityEngine;

public class GroupButton : MonoBehaviour {

	public UIButton ON,OFF;

	public void SetButtonState(bool IsON){
		if(IsON){
			ON.normalSprite = "Button_CTA_Blue_9Slice";
			OFF.normalSprite = "Button_TAB_On_9Slice";
		}else{
			ON.normalSprite = "Button_TAB_On_9Slice";
			OFF.normalSprite = "Button_CTA_Blue_9Slice";
		}
	}
}
