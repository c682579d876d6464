/*
 * On click, destroys the assigned root object if one is set.
 */
using UnityEngine;

public class ApplyNameChangeButton : MonoBehaviour {
	
	public GameObject _root;
	
	void OnClick()
	{
		if(_root != null){
			Destroy(_root);
		}
	}
}
