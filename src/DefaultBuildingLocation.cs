/*
 * Lets scene markers supply a default placement for each building type. Each marker adds itself to
 * a shared static list in Awake and leaves it in OnDestroy. The static lookups scan that list for
 * the first marker whose BuildingType matches. Every lookup falls back to a neutral result (zero
 * vector, identity rotation or false) in two cases: when no marker has ever registered, or when
 * needTutorial is true and TutorialsManager reports no main tutorials left.
 */
using UnityEngine;
using System.Collections.Generic;

public class DefaultBuildingLocation : MonoBehaviour
{
	/// <summary>
	/// Shared by all markers and created on first use; it stays null until some marker has woken,
	/// and the lookups treat that as having no markers.
	/// </summary>
	protected static List<DefaultBuildingLocation> allInstances;

	public eBuildingType BuildingType;

	protected static void AddInstance(DefaultBuildingLocation item)
	{
		if(allInstances == null)
			allInstances = new List<DefaultBuildingLocation>();

		// Duplicates are rejected so one marker is never listed twice or needs two removals.
		if(allInstances.Contains(item))
			return;

		allInstances.Add(item);
	}

	protected static void RemoveInstance(DefaultBuildingLocation item)
	{
		if(allInstances == null)
			allInstances = new List<DefaultBuildingLocation>();

		if(!allInstances.Contains(item))
			return;

		allInstances.Remove(item);
	}

	public static Vector3 GetDefaultPositionFor(eBuildingType buildingType, bool needTutorial=true)
	{
		if(allInstances == null)
			return Vector3.zero;

		// With no TutorialsManager the tutorial gate is skipped and the search runs; passing
		// needTutorial as false skips it too.
		if(TutorialsManager.Instance != null)
		{
			if(needTutorial && !TutorialsManager.Instance.AnyMainTutorialsLeftToDo())
				return Vector3.zero;
		}

		// Scans in registration order, so when two markers share a type, the one that woke first
		// wins.
		for(int i=0;i<allInstances.Count;i++)
		{
			DefaultBuildingLocation instance = allInstances[i];
			if( instance != null && instance.transform != null && instance.BuildingType == buildingType)
				return instance.transform.position;
		}
		return Vector3.zero;
	}

	public static Quaternion GetDefaultRotationFor(eBuildingType buildingType, bool needTutorial=true)
	{
		if(allInstances == null)
			return Quaternion.identity;
		
		if(TutorialsManager.Instance != null)
		{
			if(needTutorial && !TutorialsManager.Instance.AnyMainTutorialsLeftToDo())
				return Quaternion.identity;
		}
		
		for(int i=0;i<allInstances.Count;i++)
		{
			DefaultBuildingLocation instance = allInstances[i];
			if( instance != null && instance.transform != null && instance.BuildingType == buildingType)
				return instance.transform.rotation; 
		}
		return Quaternion.identity;
	}

	public static Vector3 GetDefaultScaleFor(eBuildingType buildingType, bool needTutorial=true)
	{
		if(allInstances == null)
			return Vector3.zero;
		
		if(TutorialsManager.Instance != null)
		{
			if(needTutorial && !TutorialsManager.Instance.AnyMainTutorialsLeftToDo())
				return Vector3.zero;
		}
		
		for(int i=0;i<allInstances.Count;i++)
		{
			DefaultBuildingLocation instance = allInstances[i];
			if( instance != null && instance.transform != null && instance.BuildingType == buildingType)
				return instance.transform.localScale; 
		}
		// A miss yields a zero scale here, not a unit scale.
		return Vector3.zero;
	}

	public static bool GetDefaultTransformFor(eBuildingType buildingType, ref Vector3 position, ref Quaternion rotation, ref Vector3 scale, bool needTutorial=true)
	{
		if(allInstances == null)
			return false;
		
		if(TutorialsManager.Instance != null)
		{
			if(needTutorial && !TutorialsManager.Instance.AnyMainTutorialsLeftToDo())
				return false;
		}

		// Unlike the single-value lookups, this one first maps the requested type through
		// BuildingManager.GetHumanVersion and matches markers against the mapped type.
		buildingType = BuildingManager.GetHumanVersion(buildingType);

		for(int i=0;i<allInstances.Count;i++)
		{
			DefaultBuildingLocation instance = allInstances[i];
			if( instance != null && instance.BuildingType == buildingType)
			{
				Transform t = instance.transform;
				position = t.position;
				// The stored position is adjusted by ToolKit.DropToGround before it is handed
				// back, while rotation and scale are copied unchanged.
				ToolKit.DropToGround(ref position);
				rotation = t.rotation; 
				scale = t.localScale;
				return true;
			}
		}
		// On every false return the ref arguments keep whatever the caller passed in.
		return false;
	}

	void Awake()
	{
		AddInstance(this);
	}

	void OnDestroy()
	{
		RemoveInstance(this);
	}
}
