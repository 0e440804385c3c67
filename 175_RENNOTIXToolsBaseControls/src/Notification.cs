namespace RENNOTIX.ToolsBase.Controls
{
	/// <summary>
	/// Notification codes (NMHDR.code) of the native list view and tooltip controls.
	/// </summary>
	internal enum Notification : int
	{
		LVN_FIRST = -100,
		LVN_ITEMCHANGED = LVN_FIRST - 1,
		LVN_BEGINDRAG = LVN_FIRST - 9,
		LVN_BEGINRDRAG = LVN_FIRST - 11,
		TTN_FIRST = -520,
		TTN_GETDISPINFOW = TTN_FIRST - 10,
	}
}
