/*
 * Draws selection gizmos for this object by forwarding to a SplineCreator or ShipPathCreator on
 * its parent, which Initialize looks for every 0.1 seconds until one turns up.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class RoadData : MonoBehaviour {


	SplineCreator m_Parent = null;
	ShipPathCreator m_Parent2 = null;
	bool bShipPath = false;
	public float Width = 2f;

	// Use this for initialization
	void Start () {
		StartCoroutine (Initialize ());
	}

	IEnumerator Initialize(){
		while(m_Parent==null && m_Parent2 ==null){
			m_Parent = transform.parent.gameObject.GetComponent<SplineCreator> () as SplineCreator;
			m_Parent2 = transform.parent.gameObject.GetComponent<ShipPathCreator>() as ShipPathCreator;
			// Without a SplineCreator, the ShipPathCreator is the one drawn.
			if(m_Parent==null)
				bShipPath = true;
			yield return new WaitForSeconds(0.1f);
		}
	}

	void OnDrawGizmosSelected(){
		if(m_Parent==null && m_Parent2 ==null) {
			Initialize();
		}
		if (m_Parent==null && m_Parent2 ==null) {
			return;
		}
		if(!bShipPath)
			m_Parent.DrawGizmosSelected ();
		else m_Parent2.DrawGizmosSelected();
	}



}
