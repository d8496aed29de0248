namespace Nornenia.UI
{
	/// <summary>
	/// The state a caption button is drawn in; each has its own image in CaptionButtonAppearance.
	/// </summary>
	internal enum CaptionButtonState
	{
		Normal,
		Hover,
		Active,
		Disabled
	}
}
