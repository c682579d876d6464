/*
 * Holds a unit's numeric id and UnitTypes kind as settable state, with a static format version
 * number.
 */
using System; 

// Data about a unit
public class UnitData {
	static public int UNIT_DATA_VERSION = 2;
	
	private int unitId;
	private UnitTypes unitType;
	
	/* Unit Data */
	internal int UnitId {
		get { return unitId; }
		set { unitId = value; }
	}
	
	internal UnitTypes Type {
		get { return unitType; }
		set { unitType = value; }
	}
}
