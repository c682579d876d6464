/*
 * On Awake, clones m_Object as a sibling of this object with zero local position and rotation and
 * unit scale; with no m_Object it does nothing.
 */
using UnityEngine;

public class InstantiateObject : MonoBehaviour
{
	public GameObject m_Object;
	
	void Awake()
	{
		if ( ! m_Object )
            return;
        GameObject objClone = (GameObject)Object.Instantiate(m_Object);
		if(objClone != null)
		{
			objClone.transform.parent = transform.parent;
			objClone.transform.localPosition = Vector3.zero;
			objClone.transform.localRotation = Quaternion.identity;
			objClone.transform.localScale = Vector3.one;
		}
	}
}
