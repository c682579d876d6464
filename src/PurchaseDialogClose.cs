/*
 * Runs the optional OnClicked callback, then destroys the dialog's GameObject.
 */
using UnityEngine;
using System;

public class PurchaseDialogClose : MonoBehaviour 
{
	public Action OnClicked;

	public void CloseClicked()
	{
		if (OnClicked != null) {
			OnClicked();
		}

		Destroy(gameObject);
	}


}
