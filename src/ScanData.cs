using System;

/// <summary>
/// The pending scan (unit kind and chance in tenths of a percent) and the time of the last free
/// scan.
/// </summary>
[Serializable]
public class ScanData {
	public const long scanIntervalInSeconds = 4 * 3600;

	public int unitId;
	public int chance;
	public long time;

	public bool CanScan() {
		return Global.HasIntervalElapsed(Global.UnixTimeInSeconds() - time, scanIntervalInSeconds);
	}
}
