/*
 * An empty MonoBehaviour: Start and Update have no body, so attaching it adds no behaviour.
 */
using UnityEngine;

public class Rubble : MonoBehaviour
{
    private void Start ()
    {
	
	}
	
	private void Update ()
    {
	    
	}
}
