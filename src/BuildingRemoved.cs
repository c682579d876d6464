using UnityEngine;

public class BuildingRemoved : MonoBehaviour {

	private float velocity ;
	/// <summary>
	/// Spring pulls the building toward a point 10 units below its start, with damping, for two
	/// seconds.
	/// </summary>
	private float springConstant = 30f;		//-- Added is use of the Hooke's Law formula, F = -kx
	private float dampingConstant = 10f;		//-- dampingConstant applied	
	private float bounceTime = 2f;
	private Vector3 targetPosition; 

	void Awake() {
	
		if (gameObject != null) {
			targetPosition = gameObject.transform.position;
			targetPosition.y -= 10;
			velocity = 0;
			bounceTime = 2;
		}
	}
	
	
	// Use this for initialization
	void Start() {

	}
	

	// Update is called once per frame
	void Update () {

		Vector3 pos = gameObject.transform.position;

		float distance = pos.y - targetPosition.y;
		float acceleration = distance * -springConstant - velocity * dampingConstant;
		velocity += acceleration * Time.deltaTime;
		float yPos =  velocity * Time.deltaTime;

		bounceTime-= Time.deltaTime;
		// After the time runs out it snaps to the target and the object is destroyed.
		if (bounceTime < 0) {
			gameObject.transform.position = targetPosition;
			velocity = 0;
			Destroy(gameObject);
		} else {
			pos.y += yPos;
			gameObject.transform.position = pos;
		}	
	}

}
