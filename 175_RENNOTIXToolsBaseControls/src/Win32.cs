namespace RENNOTIX.ToolsBase.Controls
{
	/// <summary>
	/// Window message numbers compared against Message.Msg.
	/// </summary>
	internal static class Win32
	{
		public const int WM_MOUSEWHEEL = 0x020A;
	}
}
