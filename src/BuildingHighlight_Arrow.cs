/*
 * Bobs the arrow 0.8 units around local height 4, about once per 0.9 seconds, using real time
 * unaffected by timeScale.
 */
using UnityEngine;

public class BuildingHighlight_Arrow : MonoBehaviour
{
	void Start()
	{
	
	}
	// Update is called once per frame
	void Update()
	{
        Vector3 newPos = gameObject.transform.localPosition;
        newPos.y = (Mathf.Sin(Time.realtimeSinceStartup * 7.0f) * 0.8f) + 4f;
        gameObject.transform.localPosition = newPos;
    }
}
