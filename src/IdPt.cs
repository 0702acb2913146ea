using System;

/// <summary>
/// A formation entry: unit id and its offset from the goal cell (x 0 to 9, y -3 to 3).
/// </summary>
[Serializable]
public class IdPt {
	public long id;
	public int x;
	public int y;

	public IdPt(long id, int x, int y) {
		this.id = id;
		this.x = x;
		this.y = y;
	}

	public IdPt(long id, ushort pt) : this(id, XFromSinglePt(pt), YFromSinglePt(pt)) {
	}

	public bool IsEqual(IdPt other) {
		return id == other.id && x == other.x && y == other.y;
	}

	/// <summary>
	/// The column goes in the high bits and the row, shifted to 0 to 6, in the low three bits.
	/// </summary>
	public ushort ToSinglePt() {
		return (ushort)((x << 3) | (y + 3));
	}

	public static int XFromSinglePt(ushort pt) {
		return pt >> 3;
	}

	public static int YFromSinglePt(ushort pt) {
		return (pt & 7) - 3;
	}
}
