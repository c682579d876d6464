/*
 * Rum storage building that reports its rum amount and capacity from Data. These values feed both
 * the storage bar (range 0 to RumStorageSpace, current RumAmount) and the storage queries that
 * tell other code it holds rum.
 */
using System;

public class BuildingRumStorage : Building 
{
	// ----------------------

    public override string GetValueString()
    {
        return Language.Get("STORAGE_SPACE", "Buildings").Replace("{X}", Data.RumAmount.ToString()).Replace("{Y}", Data.RumStorageSpace.ToString());
    }

    public override float GetValueMin()
    {
        return 0;
    }
    
    public override float GetValueMax()
    {
        return Data.RumStorageSpace;
    }
    
    public override float GetValueCurrent()
    {
        return Data.RumAmount;
	}


	// ---------- Storage functions ------------------------

	public override bool HasRumStorageSpace()
	{
		return true;
	}

	public override int GetRumStorageMaxSpace()
	{		
		return Data.RumStorageSpace;
    }

	public override int GetRumStorageSpaceLeft()
	{
		// Example: a capacity of 5000 holding 1200 rum leaves 3800.
		return Data.RumStorageSpace - Data.RumAmount;
	}

	public override int GetRumAmountInStorage()
	{
		return Data.RumAmount;
    }


}
