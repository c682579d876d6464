/*
 * Each frame, while the building's data reports training, it checks the unit queue and plays the
 * training animation.
 */
using UnityEngine;

public class BuildingWorkshop : Building
{	
	protected override void Update ()
	{
		base.Update();

		if (CanHireUnits())
		{
			if (data.IsTraining())
			{
				CheckUnitQueuePool();
				PlayAnimation(animTraining);
			}
		}
	}
	
	public override bool CanHireUnits()
	{
		return true;
	}
}
