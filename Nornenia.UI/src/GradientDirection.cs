namespace Nornenia.UI
{
	/// <summary>
	/// The direction in which a GradientLine runs from ForeColor to BackColor: west to east, east
	/// to west, north to south or south to north.
	/// </summary>
	public enum GradientDirection
	{
		WE,
		EW,
		NS,
		SN
	}
}
