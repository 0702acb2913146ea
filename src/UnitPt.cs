using System;

/// <summary>
/// A unit with its formation offset from the goal cell: x columns to the left, y rows up.
/// </summary>
[Serializable]
public class UnitPt : UnitDesc {
	public int x;
	public int y;

	public UnitPt() {
	}

	public UnitPt(UnitDesc desc, int x, int y) {
		id = desc.id;
		unitId = desc.unitId;
		name = desc.name;
		trait = desc.trait;
		exp = desc.exp;
		this.x = x;
		this.y = y;
	}

	public UnitPt(UnitDesc desc, ushort pt) : this(desc, IdPt.XFromSinglePt(pt), IdPt.YFromSinglePt(pt)) {
	}
}
