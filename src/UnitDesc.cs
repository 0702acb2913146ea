using System;

/// <summary>
/// One unit the player holds, as saved in the box and sent by the server.
/// </summary>
[Serializable]
public class UnitDesc {
	public long id;
	public int unitId;
	public string name;
	public long trait;
	public int exp;
}
