/*
 * Records unit's position each frame while its x is below 9000; once unit's name ends with _DEST,
 * spawns particle from the pool at the last recorded position and removes this component.
 */
using UnityEngine;

public class DestructionParticle : MonoBehaviour {
    
    public GameObject particle;

    public GameObject unit;

    Vector3 position;


	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {

        if (particle != null && unit.name.EndsWith("_DEST"))
        {
            ObjectPoolManager.CreatePooledParticle(particle, position, transform.rotation, 1f, 6f);
            Destroy(this);
        }
        else if (unit.transform.position.x < 9000) position = unit.transform.position;
	}
}
