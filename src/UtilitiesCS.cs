/// <summary>
/// Small shared helpers.
/// </summary>
public static class UtilitiesCS
{
	/// <summary>
	/// Whole seconds as "m:ss", e.g. 75.4 gives "1:15"; negative values get a leading "-".
	/// </summary>
	public static string minSecsToStr(float seconds)
	{
		int s = (int)System.Math.Abs(seconds);
		return (seconds <= -1f ? "-" : "") + s / 60 + ":" + (s % 60).ToString("00");
	}
}
