/*
 * Loads memorytrackerguipart.exe by reflection and drives its MemoryStateView control in a fixed
 * order: SetData, one paint onto an off-screen bitmap, then ClearData. It then checks that a mouse
 * move arriving before any new paint does not throw.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using memorytracker;
using NUnit.Framework;

namespace Tests.MemoryTrackerGui
{
	/// <summary>
	/// The memory-state map of memorytrackerguipart.exe, driven as its window drives it.
	/// </summary>
	[TestFixture]
	public class MemoryStateViewTests
	{
		[Test]
		public void AMouseMoveAfterTheDataWasClearedAndBeforeTheRepaintIsIgnored()
		{
			// Non-public flags are needed because OnPaint and OnMouseMove are protected members of
			// Control.
			const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			Assembly gui = Assembly.LoadFrom(Path.Combine(TestContext.CurrentContext.TestDirectory, "memorytrackerguipart.exe"));
			Type type = gui.GetType("memorytrackerguipart.MemoryStateView");
			using (var view = (Control)Activator.CreateInstance(type))
			using (var image = new Bitmap(256, 256))
			using (Graphics graphics = Graphics.FromImage(image))
			{
				view.Size = new Size(256, 256);
				// SetData gets a history for one pool and an empty event list; the paint after it
				// draws the view once with that data before ClearData removes it.
				type.GetMethod("SetData").Invoke(view, new object[] { new AllocationHistory(new PoolInfo("System", 0x10000, 0x10000, 0)), new List<KeyValuePair<ulong, int>>(), 0, null });
				type.GetMethod("OnPaint", all).Invoke(view, new object[] { new PaintEventArgs(graphics, new Rectangle(0, 0, 256, 256)) });
				type.GetMethod("ClearData").Invoke(view, null);

				// The mouse event has no button pressed and falls at (10, 10), inside the 256x256
				// view.
				Assert.DoesNotThrow(() => type.GetMethod("OnMouseMove", all).Invoke(view, new object[] { new MouseEventArgs(MouseButtons.None, 0, 10, 10, 0) }));
			}
		}
	}
}
