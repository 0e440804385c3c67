using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using RENNOTIX.ToolsBase.Model.Engine;

namespace RENNOTIX.Tools.Editor.Views.Engine
{
	/// <summary>
	/// The panel the active engine renders into: its handle is the parent window sent to the
	/// engine ("SetupWindow"), and Engine is set once the engine window exists.
	/// </summary>
	internal sealed class EnginePanel : Panel, IEngineHost
	{
		public EnginePanel()
		{
			AllowDrop = true;
		}

		public ActiveEngineController Engine { get; set; }

		/// <summary>
		/// Whether the engine renders into a window of its own instead of a child of this panel.
		/// </summary>
		public bool UseOffscreenEngineWindow { get; set; }

		/// <summary>
		/// Whether the engine's window has the keyboard focus.
		/// </summary>
		public bool EngineWindowHasFocus
		{
			get { return OnWindows && Engine != null && Engine.Window.Handle != IntPtr.Zero && GetFocus() == Engine.Window.Handle; }
		}

		/// <summary>
		/// Gives the panel the context menu that the engine view fills when it opens.
		/// </summary>
		public void InitializeContextMenu()
		{
			ContextMenuStrip = new ContextMenuStrip();
		}

		/// <summary>
		/// Gives the keyboard focus to the engine's own window inside the panel.
		/// </summary>
		public void FocusEditorServerWindow()
		{
			if (OnWindows && Engine != null && Engine.Window.Handle != IntPtr.Zero)
				SetFocus(Engine.Window.Handle);
			else
				Focus();
		}

		protected override void OnDragOver(DragEventArgs drgevent)
		{
			base.OnDragOver(drgevent);
			if (Engine != null)
				drgevent.Effect = drgevent.AllowedEffect & DragDropEffects.Copy;
		}

		protected override void OnDragDrop(DragEventArgs drgevent)
		{
			base.OnDragDrop(drgevent);
			if (Engine != null)
				Engine.HandleDragDropFromEnginePanel(drgevent);
		}

		/// <summary>
		/// Whether user32's focus functions exist: elsewhere (Mono) the engine's window belongs to
		/// another process that this one cannot focus, and the panel takes the focus itself.
		/// </summary>
		private static readonly bool OnWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;

		[DllImport("user32.dll")]
		private static extern IntPtr SetFocus(IntPtr hWnd);

		[DllImport("user32.dll")]
		private static extern IntPtr GetFocus();
	}
}
