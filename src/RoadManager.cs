/*
 * Builds "SplineRoad" objects, each a SplineCreator road along the straight line between two
 * buildings, and records each pair with its road in allBuildingData. A pair qualifies when neither
 * building is a wall or wall corner, both stand at exactly the same height, and a raycast between
 * them hits nothing but the second building. Initialize pairs up allBuildings; CheckConnections
 * pairs a given list and skips pairs already recorded in either order. Start deactivates this
 * object.
 */
using UnityEngine;
using System.Collections.Generic;


public class RoadManager : MonoBehaviour {

	/// <summary>
	/// A struct, so reusing one bdData variable is fine: each Add stores a copy.
	/// </summary>
	struct buildingData
	{
		public Building building1;
		public Building building2;
		public GameObject road;
	}
	
	List<Building> allBuildings = new List<Building>();
	List<buildingData> allBuildingData = new List<buildingData>();



	void Start () {
		gameObject.SetActive (false);
	}

	
	void Initialize(){
		buildingData bdData;
		bdData = new buildingData();
		SplineCreator spline;
		Vector3[] path = new Vector3[4];
		
		// Each outer pass drops the front of this copy, so the inner loop sees only later
		// buildings and each pair is tried once: A, B, C gives A-B, A-C, B-C.
		List<Building> candidates = allBuildings.GetRange(0,allBuildings.Count);
		
		foreach (Building candidate in allBuildings) {
			candidates.RemoveAt(0);	
			foreach(Building candidate2 in candidates){
				
				if((candidate != candidate2)  && candidate.GetComponent(typeof(BuildingWall))==null && candidate2.GetComponent(typeof(BuildingWall))==null && 
				   candidate.GetComponent(typeof(BuildingWallCorner))==null && candidate2.GetComponent(typeof(BuildingWallCorner))==null){
					if(candidate.transform.position.y==candidate2.transform.position.y && CheckCollision(candidate,candidate2)){
					int i = 0;
					Collider collide;
					
					collide = candidate.gameObject.GetComponent(typeof(Collider)) as Collider;
					
					bdData.building1 = candidate;
					bdData.building2 = candidate2;
					
					bdData.road = new GameObject("SplineRoad");
					bdData.road.AddComponent(typeof(SplineCreator));
					spline = bdData.road.GetComponent(typeof(SplineCreator)) as SplineCreator;
					
					for(i = 0; i < 4; i++){
						// Waypoints lie at 0, 1/3, 2/3 and all of the way: from (0,0,0) to (9,0,0)
						// they fall at x = 0, 3, 6, 9.
						path[i] = candidate.transform.position + ((candidate2.transform.position-candidate.transform.position)/3)*i;
						spline.AddWayPoint(path[i],0.7f);
					}
					spline.CreateRoad();
					
					
					
					allBuildingData.Add(bdData);
					}
					
				}
			}
		}
	}
	
	/// <summary>
	/// Casts from one unit above the first building toward the raised second, over exactly their
	/// distance; returns true when nothing is hit or the first hit is the second building's own
	/// GameObject.
	/// </summary>
	bool CheckCollision(Building one, Building two){
		Vector3 pos = one.transform.position;
		Vector3 pos1 = two.transform.position;
		pos.y += 1f;
		pos1.y += 1f;
		Vector3 fwd = pos1-pos;
		RaycastHit rHit;
		if (Physics.Raycast(pos,fwd,out rHit,Vector3.Distance(pos,pos1))){
			if (rHit.collider.gameObject!=two.gameObject) {
			return false;
		}
		}
		return true;
	}
	
	void CheckConnections(List<Building> Candidates){
		buildingData bdData;
		bdData = new buildingData();
		SplineCreator spline;
		Vector3[] path = new Vector3[4];
		
		List<Building> candidates = new List<Building>();
		candidates = Candidates.GetRange(0,Candidates.Count);
		
		foreach (Building candidate in Candidates) {
			
			candidates.RemoveAt(0);	
			foreach(Building candidate2 in candidates){
				if((candidate != candidate2)  &&  candidate.GetComponent(typeof(BuildingWall))==null && candidate2.GetComponent(typeof(BuildingWall))==null  
				   && candidate.GetComponent(typeof(BuildingWallCorner))==null && candidate2.GetComponent(typeof(BuildingWallCorner))==null){
					if(candidate.transform.position.y==candidate2.transform.position.y && CheckCollision(candidate,candidate2)){
					bool bExists = false;
					
					// Checks every record, in both orders.
					foreach (buildingData bd in allBuildingData) {
						if ((bd.building1==candidate && bd.building2 ==candidate2)){
							bExists = true;
						}else if ((bd.building2==candidate && bd.building1 ==candidate2)){
							bExists = true;
						}
					}
					
					if (!bExists) {
						int i = 0;
						Collider collide;
						
						collide = candidate.gameObject.GetComponent(typeof(Collider)) as Collider;
						
						bdData.building1 = candidate;
						bdData.building2 = candidate2;
						
						bdData.road = new GameObject("SplineRoad");
						bdData.road.AddComponent(typeof(SplineCreator));
						spline = bdData.road.GetComponent(typeof(SplineCreator)) as SplineCreator;
						
						for(i = 0; i < 4; i++){
							path[i] = candidate.transform.position + ((candidate2.transform.position-candidate.transform.position)/3)*i;
							spline.AddWayPoint(path[i],0.7f);
						}
						spline.CreateRoad();
						
						
						
						allBuildingData.Add(bdData);
					}
					}
				}
			}
		}
	}


	// Update is called once per frame
	void Update () {
	
	}
}
