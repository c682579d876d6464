using UnityEngine;

/// <summary>
/// One action of a JALROTIA.EventSystem, run through Do when the system fires.
/// </summary>
public class ObjectEventBase : MonoBehaviour
{
	public GameObject Parent;

	public virtual void Do(Object instigator)
	{
	}
}
