/*
 * Drives Sweet's main window the way a user would on a fresh project of three conversations:
 * clicks menus and tree nodes, right-clicks list lines, types into cells and answers the dialogs
 * it opens. Pointer and key input is delivered by invoking Control.WndProc through reflection with
 * Win32 message codes, aimed where Mono's controls receive them, such as a list view's inner item
 * control and the window XplatUI reports as focused. Answering runs a Windows Forms timer that,
 * while a modal dialog pumps messages, hands each visible form of a known type name its step once.
 * OnTheProjectWithoutAnAssert and WithSourceControl collect G2Debug asserts and require none;
 * WithSourceControl also points the Perforce variables at a local server and restores them and
 * FileManager's static fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using NUnit.Framework;
using RENNOTIX.Apps.Sweet.SweetDLL;
using RENNOTIX.Apps.Sweet.SweetDLL.Core;
using RENNOTIX.Tools.Base;

namespace Tests.Sweet
{
	/// <summary>
	/// Sweet's main window on a project of three conversations "\conversations\Intro\{Gate,Hello,Market}":
	/// BOB (played by Ann) says "Hello there", EVE "Good morning"; the windows it opens are
	/// answered as a user would.
	/// </summary>
	[TestFixture]
	public class SweetWindowTests
	{
		string root;

		string ScriptPath
		{
			get { return Path.Combine(root, "Test.sweet"); }
		}

		[SetUp]
		public void SetUp()
		{
			root = Path.Combine(Path.GetTempPath(), "sweetwindow_" + Guid.NewGuid().ToString("N"));
			// The setup project maps BOB to an actor; other projects made by MakeProject can pass
			// no actors.
			MakeProject(ScriptPath, "<Actors><Actor version=\"1\" name=\"Ann\"><Character name=\"BOB\" /></Actor></Actors>");
		}

		[TearDown]
		public void TearDown()
		{
			Directory.Delete(root, true);
		}

		/// <summary>
		/// Writes the project file with SoundPath always under this test's root and the given
		/// actors fragment, then saves three conversations, each with BOB's line, EVE's line and a
		/// third empty item with no character or text.
		/// </summary>
		void MakeProject(string path, string actors)
		{
			Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(path), "conversations", "Intro"));
			File.WriteAllText(path, "<SweetProject><DefaultLanguage>en</DefaultLanguage><Languages><Language code=\"en\" name=\"English\" /></Languages>" +
				"<SoundPath>" + Path.Combine(root, "Sounds") + "</SoundPath>" + actors + "</SweetProject>");
			var script = new ScriptModel(path, new ErrorList());
			foreach (var name in new[] { "Gate", "Hello", "Market" })
			{
				var conversation = script.AddNewConversation(name, "\\conversations\\Intro", ConversationModel.ConversationTypeEnum.Conversation);
				var bob = conversation.AddNewDialogItem(true);
				bob.CharacterName = "BOB";
				bob.AssignTranslation("en", "Hello there", DialogItemModel.TranslationEditMode.FullChange);
				var eve = conversation.AddNewDialogItem(true);
				eve.CharacterName = "EVE";
				eve.AssignTranslation("en", "Good morning", DialogItemModel.TranslationEditMode.FullChange);
				// The empty third item is why lists end in a "" row and the Word export must skip
				// an empty paragraph.
				conversation.AddNewDialogItem(true);
			}
			script.SaveToFile(null, 0);
		}

		static void Click(MainForm form, string menu, string entry)
		{
			// Menu texts keep their '&' mnemonics, so callers pass "&File"; Single throws when the
			// entry is missing or doubled.
			var item = form.MainMenuStrip.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == menu);
			item.DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == entry).PerformClick();
		}

		/// <summary>
		/// Runs the action, answering each window it opens once with the step given for the name of
		/// the window's type; a window of another type (a box that a background task of an earlier
		/// test put up in this process) does not hold the answers back.
		/// </summary>
		static void Answering(Action action, Dictionary<string, Action<Form>> steps)
		{
			// A window stays open over many 100 ms ticks, so this set keeps it from getting its
			// step twice.
			var answered = new HashSet<Form>();
			// A Windows Forms timer ticks through the UI thread's message loop, so it still fires
			// while a modal dialog opened by action is running.
			using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
			{
				timer.Tick += (s, e) =>
				{
					List<Form> windows;
					try
					{
						windows = Application.OpenForms.Cast<Form>().ToList();
					}
					catch (InvalidOperationException)
					{
						// The other thread's box came or went while the list was read; the next tick reads it again.
						return;
					}
					foreach (var window in windows)
					{
						// Add returns false for a window already answered, so one call both tests
						// and records it.
						if (window.Visible && steps.ContainsKey(window.GetType().Name) && answered.Add(window))
						{
							// BeginInvoke queues the step on the window's thread, so it runs after
							// the tick returns.
							window.BeginInvoke(steps[window.GetType().Name], window);
						}
					}
				};
				timer.Start();
				// action runs synchronously; leaving the using block disposes the timer, so
				// nothing is answered after it returns.
				action();
			}
		}

		static T Find<T>(Control parent, string name) where T : Control
		{
			// Searches all descendants by Name; Single requires exactly one match.
			return (T)parent.Controls.Find(name, true).Single();
		}

		static void DoubleClick(TreeView tree, TreeNode node)
		{
			// OnNodeMouseDoubleClick is protected, so reflection calls it to raise
			// NodeMouseDoubleClick with a left button and two clicks.
			typeof(TreeView).GetMethod("OnNodeMouseDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(tree, new object[] { new TreeNodeMouseClickEventArgs(node, MouseButtons.Left, 2, 0, 0) });
		}

		static void RightClick(TreeView tree, TreeNode node)
		{
			typeof(TreeView).GetMethod("OnNodeMouseClick", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(tree, new object[] { new TreeNodeMouseClickEventArgs(node, MouseButtons.Right, 1, 0, 0) });
		}

		/// <summary>A left click on the item as Mono's list view gets it from the X server.</summary>
		static void ClickItem(ListView list, string text)
		{
			// Items[text] looks the item up by key (its Name), not its Text; 0x201 and 0x202 are
			// WM_LBUTTONDOWN and WM_LBUTTONUP.
			Mouse(list, list.Items[text].Bounds, 0x201, 0x202);
		}

		/// <summary>A double click on the cell as Mono's list view gets it from the X server.</summary>
		static void DoubleClick(ListView list, ListViewItem.ListViewSubItem cell)
		{
			// Down, up, WM_LBUTTONDBLCLK, up is the order a real double click arrives in.
			Mouse(list, cell.Bounds, 0x201, 0x202, 0x203, 0x202);
		}

		/// <summary>Left or right button messages with the pointer near the top left of the bounds, to a list view's item area or to another control.</summary>
		static void Mouse(Control control, System.Drawing.Rectangle bounds, params int[] messages)
		{
			// A list view's messages go to the private item_control field of Mono's ListView, the
			// child that handles its items; item bounds are measured in it.
			var target = control is ListView ? (Control)typeof(ListView).GetField("item_control", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(control) : control;
			// Two pixels in from the top-left corner keeps the point inside the item rather than
			// on its edge.
			var at = bounds.Location + new System.Drawing.Size(2, 2);
			// The real pointer is moved to the same spot as well as being packed into the
			// messages.
			Cursor.Position = target.PointToScreen(at);
			var wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance);
			foreach (int message in messages)
			{
				// wParam is 2 (MK_RBUTTON) for right down, 0 for either up and 1 (MK_LBUTTON)
				// otherwise; lParam packs y in the high word and x in the low word, so a point
				// (12, 7) gives 0x0007000C.
				wndProc.Invoke(target, new object[] { Message.Create(target.Handle, message, (IntPtr)(message == 0x204 ? 2 : message == 0x202 || message == 0x205 ? 0 : 1), (IntPtr)((at.Y << 16) | at.X)) });
			}
		}

		/// <summary>Types the text and Enter into the control that has the keyboard focus, where Mono's X11 driver hands the keys.</summary>
		static void Type(string text)
		{
			// XplatUI is internal to Mono's System.Windows.Forms, so its static GetFocus is
			// reached through reflection to get the handle of the focused control.
			var focus = (IntPtr)typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI").GetMethod("GetFocus", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
			var control = Control.FromHandle(focus);
			var wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance);
			foreach (char c in text)
			{
				// One WM_CHAR (0x102) per character, the character code in wParam.
				wndProc.Invoke(control, new object[] { Message.Create(focus, 0x102, (IntPtr)c, IntPtr.Zero) });
			}
			// A WM_KEYDOWN (0x100) of Return ends the edit.
			wndProc.Invoke(control, new object[] { Message.Create(focus, 0x100, (IntPtr)Keys.Return, IntPtr.Zero) });
		}

		/// <summary>Runs the steps on a shown window with the example script open, and checks that no assert was raised.</summary>
		void OnTheProjectWithoutAnAssert(Action<MainForm> steps)
		{
			var asserts = new List<string>();
			// Asserts are collected instead of raised; ResetAssertAction runs in finally so later
			// tests get the normal behaviour even if the steps throw.
			G2Debug.SetAssertAction(message => asserts.Add(message));
			try
			{
				using (var form = new MainForm())
				{
					form.Show();
					form.OpenProject(ScriptPath);
					steps(form);
				}
			}
			finally
			{
				G2Debug.ResetAssertAction();
			}
			// Checked after the form is disposed, so asserts raised while it closes count too.
			CollectionAssert.IsEmpty(asserts);
		}

		/// <summary>Right click on the conversation in the project tree > the entry.</summary>
		static void RightClick(MainForm form, string conversation, string entry)
		{
			var tree = Find<TreeView>(form.SolutionExplorer, "treeView");
			var node = AllNodes(tree.Nodes).Single(n => n.Text == conversation);
			RightClick(tree, node);
			node.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == entry).PerformClick();
		}

		/// <summary>Right click on the conversation in the project tree > New List View.</summary>
		static ListView NewListView(MainForm form, string conversation)
		{
			RightClick(form, conversation, "New List View");
			// Single assumes this is the only ListView on the form; a second open list view would
			// make it throw.
			return AllControls(form).OfType<ListView>().Single();
		}

		/// <summary>A right click on the list's line, then the entry of the menu it opens.</summary>
		static void RightClick(ListView list, string line, string entry)
		{
			Mouse(list, list.Items.Cast<ListViewItem>().Single(i => i.Text == line).Bounds, 0x204, 0x205);
			// The list's menu sits in the private cmsOptions field of its parent; the entry is
			// clicked directly since the popup itself is not driven.
			var menu = (ContextMenuStrip)list.Parent.GetType().GetField("cmsOptions", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(list.Parent);
			menu.Items.Cast<ToolStripItem>().Single(i => i.Text == entry).PerformClick();
		}

		/// <summary>The script view's lines from the top.</summary>
		static List<RENNOTIX.Apps.Sweet.SweetDLL.ConversationScriptWriterView.DialogItemScriptWriterView> ScriptLines(MainForm form)
		{
			// Ordering by Top gives the lines in the order they are shown.
			return AllControls(form).OfType<RENNOTIX.Apps.Sweet.SweetDLL.ConversationScriptWriterView.DialogItemScriptWriterView>().OrderBy(v => v.Top).ToList();
		}

		static ListViewItem.ListViewSubItem Cell(ListView list, string line, string column)
		{
			// The line is found by its first-column text and the column by its header text, whose
			// index picks the subitem.
			return list.Items.Cast<ListViewItem>().Single(i => i.Text == line).SubItems[list.Columns.Cast<ColumnHeader>().Single(c => c.Text == column).Index];
		}

		static IEnumerable<Control> AllControls(Control control)
		{
			// Depth first, each control before its children, evaluated lazily.
			return control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(AllControls(c)));
		}

		static IEnumerable<TreeNode> AllNodes(TreeNodeCollection nodes)
		{
			return nodes.Cast<TreeNode>().SelectMany(node => new[] { node }.Concat(AllNodes(node.Nodes)));
		}

		static IEnumerable<string> Tabs(Control control)
		{
			return AllControls(control).OfType<TabPage>().Select(page => page.Text);
		}

		[Test]
		public void ConversationsOpenByDoubleClickOneAfterAnotherAndInTheNextProject()
		{
			// The second project lies in a subfolder of root and has no actors.
			string second = Path.Combine(root, "second", "Second.sweet");
			MakeProject(second, string.Empty);
			using (var form = new MainForm())
			{
				form.Show();
				foreach (var path in new[] { ScriptPath, second })
				{
					form.CloseProject();
					form.OpenProject(path);
					var tree = Find<TreeView>(form.SolutionExplorer, "treeView");
					tree.ExpandAll();
					// The node list is copied first, so tabs opening while it is walked cannot
					// disturb the enumeration.
					foreach (var node in AllNodes(tree.Nodes).Where(n => n.Tag is ConversationModel).ToList())
					{
						DoubleClick(tree, node);
					}
					// Order-free; switching projects must leave only the new project's three
					// conversation tabs besides Project.
					CollectionAssert.AreEquivalent(new[] { "Project", "Gate", "Hello", "Market" }, Tabs(form).ToArray());
				}
			}
		}

		[Test, Timeout(60000)]
		public void ExitWithAListViewOpenClosesTheWindowWithoutAnAssert()
		{
			OnTheProjectWithoutAnAssert(form =>
			{
				NewListView(form, "Hello");
				Click(form, "&File", "E&xit");
				Assert.IsTrue(form.IsDisposed, "the window closed");
			});
		}

		[Test, Timeout(60000)]
		public void DoubleClickOnADialogCellTypingAndEnterChangeTheLine()
		{
			using (var form = new MainForm())
			{
				form.Show();
				form.OpenProject(ScriptPath);
				var list = NewListView(form, "Hello");
				DoubleClick(list, Cell(list, "Hello there", "Dialog (English)"));
				// The double click opened an editor that has the focus, so the keys go there.
				Type("Hi Bob");
				// Finding the cell by its new text proves the list refreshed, and the model check
				// proves the edit reached the script.
				Assert.AreEqual("Hi Bob", Cell(list, "Hi Bob", "Dialog (English)").Text);
				Assert.AreEqual("Hi Bob", form.LoadedScript.Conversations.Single(c => c.Name == "Hello")[0].ObtainTranslation("en"));
			}
		}

		[Test, Timeout(60000)]
		public void NewLineAboveASelectedLineTakesItsPlaceInTheListView()
		{
			using (var form = new MainForm())
			{
				form.Show();
				form.OpenProject(ScriptPath);
				var list = NewListView(form, "Hello");
				var line = list.Items.Cast<ListViewItem>().Single(i => i.Text == "Good morning");
				// A left click selects EVE's line first, then the right click opens the menu for
				// it.
				Mouse(list, line.Bounds, 0x201, 0x202);
				Mouse(list, line.Bounds, 0x204, 0x205);
				var menu = (ContextMenuStrip)list.Parent.GetType().GetField("cmsOptions", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(list.Parent);
				menu.Items.Cast<ToolStripItem>().Single(i => i.Text == "New Line").PerformClick();
				int id = list.Columns["Unique ID"].Index;
				// The new empty line takes position 2 and is numbered Hello_002 with no character;
				// EVE's line moves to Hello_EVE_003 and the old empty item becomes Hello_004.
				CollectionAssert.AreEqual(new[] { "Hello there Hello_BOB_001", " Hello_002", "Good morning Hello_EVE_003", " Hello_004" },
					list.Items.Cast<ListViewItem>().Select(i => i.Text + " " + i.SubItems[id].Text).ToArray());
			}
		}

		[Test, Timeout(60000)]
		public void PasteInAListViewOpenedAfterALineWasSelectedInTheScriptViewGoesAboveTheClickedRow()
		{
			OnTheProjectWithoutAnAssert(form =>
			{
				RightClick(form, "Hello", "New Script View");
				// Selects EVE's line in the script view before the list view opens.
				var eve = ScriptLines(form)[1].Controls.OfType<RichTextBox>().First();
				Mouse(eve, eve.ClientRectangle, 0x201, 0x202);
				var list = NewListView(form, "Hello");
				Mouse(list, list.Items[0].Bounds, 0x201, 0x202);
				RightClick(list, "Hello there", "Copy");
				// Pasting on the empty row inserts the copied line above it, so it lands third and
				// the empty row moves to fourth.
				RightClick(list, "", "Paste");
				CollectionAssert.AreEqual(new[] { "Hello there", "Good morning", "Hello there", "" }, list.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray());
			});
		}

		[Test, Timeout(60000)]
		public void AfterANewLineTheScriptViewShowsTheLaterLinesNewSoundFileNames()
		{
			OnTheProjectWithoutAnAssert(form =>
			{
				RightClick(form, "Hello", "New Script View");
				var list = NewListView(form, "Hello");
				RightClick(list, "Good morning", "New Line");
				// Each script line's read-only box shows its sound file; the new and empty lines
				// have none, and EVE's follows her new position 003.
				CollectionAssert.AreEqual(new[] { "Hello_BOB_001.wav", "", "Hello_EVE_003.wav", "" },
					ScriptLines(form).Select(v => v.Controls.OfType<RichTextBox>().Single(b => b.ReadOnly).Text).ToArray());
			});
		}

		[Test, Timeout(60000)]
		public void DoubleClickOnAFindResultOpensItsLine()
		{
			OnTheProjectWithoutAnAssert(form =>
			{
				// The Find entry first asks which conversations to search, answered with only
				// Hello checked, then asks for the text to find.
				Answering(() => Click(form, "&Edit", "&Find in Conversations..."), new Dictionary<string, Action<Form>>
				{
					{ "ExportWindow", window =>
						{
							foreach (var node in AllNodes(Find<TreeView>(window, "ExportTreeView").Nodes).Where(n => n.Tag is ConversationModel))
							{
								node.Checked = node.Text == "Hello";
							}
							Find<Button>(window, "ExportSelectionButton").PerformClick();
						} },
					{ "NameDialog", window =>
						{
							window.Controls.OfType<TextBox>().Single().Text = "Good morning";
							((Button)window.AcceptButton).PerformClick();
						} },
				});
				var results = AllControls(form).OfType<ListView>().Single();
				DoubleClick(results, results.Items[0].SubItems[0]);
				CollectionAssert.Contains(Tabs(form).ToArray(), "Hello");
				var hello = form.LoadedScript.Conversations.Single(c => c.Name == "Hello");
				// Only EVE's line, the one result, is selected in the opened conversation.
				CollectionAssert.AreEqual(new[] { false, true, false }, hello.DialogItems.Select(i => i.IsSelected).ToArray());
			});
		}

		[Test, Timeout(60000)]
		public void CustomColumnEditorsOfferTheScriptsValuesAndTheirChoicesAreSaved()
		{
			// Adds a checkbox column and a combo column with two values before opening; "Mood" is
			// the header while values are stored under "mood".
			File.WriteAllText(ScriptPath, File.ReadAllText(ScriptPath).Replace("</SweetProject>", "<CustomColumns><CustomColumn name=\"Loud\" type=\"CheckBox\" />" +
				"<CustomColumn name=\"mood\" displayName=\"Mood\" type=\"ComboBox\"><Value>Happy</Value><Value>Sad</Value></CustomColumn></CustomColumns></SweetProject>"));
			object[] moods;
			using (var form = new MainForm())
			{
				form.Show();
				form.OpenProject(ScriptPath);
				// Loud starts True, so the click on its checkbox turns it to False, as checked
				// after the reload.
				form.LoadedScript.Conversations.Single(c => c.Name == "Hello")[0].AssignCustomColumnValue("Loud", "True");
				var list = NewListView(form, "Hello");
				DoubleClick(list, Cell(list, "Hello there", "Mood"));
				// Double-clicking shows an editor in the list; the visible one belongs to the
				// clicked cell.
				var mood = AllControls(list).OfType<ComboBox>().Single(c => c.Visible);
				moods = mood.Items.Cast<object>().ToArray();
				mood.SelectedItem = "Sad";
				DoubleClick(list, Cell(list, "Hello there", "Loud"));
				var loud = AllControls(list).OfType<CheckBox>().Single(c => c.Visible);
				Mouse(loud, loud.ClientRectangle, 0x201, 0x202);
				// The save hands the open view's tab text to this thread.
				var saving = form.SaveScriptAsync();
				// Messages are pumped until the task completes instead of blocking on it.
				while (!saving.IsCompleted)
				{
					Application.DoEvents();
				}
			}
			// The combo's items were copied inside the using block, before the form and its
			// controls were disposed.
			CollectionAssert.AreEqual(new[] { "Happy", "Sad" }, moods);
			var bob = new ScriptModel(ScriptPath, new ErrorList()).Conversations.Single(c => c.Name == "Hello")[0];
			Assert.AreEqual("Sad", bob.ObtainCustomColumnValue("mood"));
			Assert.AreEqual("False", bob.ObtainCustomColumnValue("Loud"));
		}

		[Test, Timeout(60000)]
		public void ProjectOpensWithSourceControlSet()
		{
			// An empty step still checks that the connection is made and no assert is raised.
			WithSourceControl(form => { });
		}

		[Test, Timeout(60000)]
		public void RightClickOnASubmittedConversationOffersNoAddToPerforce()
		{
			// Starts true so a step that never runs fails the assert below.
			bool addOffered = true;
			WithSourceControl(form =>
			{
				var tree = Find<TreeView>(form.SolutionExplorer, "treeView");
				var node = AllNodes(tree.Nodes).Single(n => n.Text == "Hello");
				// A session on the same port and client as the window adds and submits Hello,
				// making it a submitted file.
				var depot = new P4Depot.Session("127.0.0.1:1666", null, "sweettest");
				Assert.IsFalse(depot.Run("add", ((ConversationModel)node.Tag).FullPath).Failed);
				Assert.IsFalse(depot.Run("submit", "-d", "Hello").Failed);
				RightClick(tree, node);
				addOffered = node.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == "Add to Perforce").Enabled;
			});
			Assert.IsFalse(addOffered);
		}

		[Test, Timeout(60000)]
		public void RefreshPerforceStatusTellsSubmittedOpenedAndLocalConversationsApart()
		{
			// Icon keys are copied inside the step and checked after the window has closed.
			var keys = new Dictionary<string, string>();
			WithSourceControl(form =>
			{
				var tree = Find<TreeView>(form.SolutionExplorer, "treeView");
				var nodes = AllNodes(tree.Nodes).Where(n => n.Tag is ConversationModel).ToDictionary(n => n.Text);
				var depot = new P4Depot.Session("127.0.0.1:1666", null, "sweettest");
				// Hello and Gate are submitted, Gate is then opened for edit, and Market is never
				// added.
				Assert.IsFalse(depot.Run("add", ((ConversationModel)nodes["Hello"].Tag).FullPath, ((ConversationModel)nodes["Gate"].Tag).FullPath).Failed);
				Assert.IsFalse(depot.Run("submit", "-d", "Hello and Gate").Failed);
				Assert.IsFalse(depot.Run("edit", ((ConversationModel)nodes["Gate"].Tag).FullPath).Failed);
				tree.Nodes[0].ContextMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == "Refresh Perforce Status").PerformClick();
				// The status refresh finishes later, so this waits up to 200 × 20 ms = 4 s for
				// Gate's icon to change.
				for (int i = 0; i < 200 && nodes["Gate"].ImageKey != "OpenForEditFile"; i++)
				{
					Application.DoEvents();
					Thread.Sleep(20);
				}
				foreach (var node in nodes.Values)
				{
					keys[node.Text] = node.ImageKey;
				}
			});
			Assert.AreEqual("OpenForEditFile", keys["Gate"]);
			Assert.AreEqual("LocalFile", keys["Market"]);
			// Hello's exact icon is not checked, only that it is neither local nor opened for
			// edit.
			Assert.AreNotEqual("LocalFile", keys["Hello"]);
			Assert.AreNotEqual("OpenForEditFile", keys["Hello"]);
		}

		/// <summary>Opens the project in a window with the Perforce stand-in set, runs the step on
		/// it once the connection is made, and closes the project.</summary>
		void WithSourceControl(Action<MainForm> step)
		{
			var asserts = new List<string>();
			bool connected = false;
			EventHandler onConnection = (s, e) => connected = true;
			var variables = new[] { "P4PORT", "P4ROOT", "P4CLIENT" };
			// Old values are kept; setting a variable back to null removes it when it was absent.
			var old = variables.Select(Environment.GetEnvironmentVariable).ToArray();
			Environment.SetEnvironmentVariable("P4PORT", "127.0.0.1:1666");
			Environment.SetEnvironmentVariable("P4ROOT", Path.Combine(root, "depot"));
			Environment.SetEnvironmentVariable("P4CLIENT", "sweettest");
			// The lock guards the list, since asserts can come from threads other than the test's.
			G2Debug.SetAssertAction(message => { lock (asserts) asserts.Add(message); });
			// The project trees of earlier tests' windows are subscribed still; only this window's
			// is to fetch from the depot (its fetches end with CloseProject).
			typeof(FileManager).GetField("ConnectionStatusChanged", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			// Subscribed after the clearing above, so this handler is the only one and is removed
			// again in finally.
			FileManager.ConnectionStatusChanged += onConnection;
			try
			{
				using (var form = new MainForm())
				{
					form.Show();
					form.OpenProject(ScriptPath);
					// Waits up to 200 × 20 ms = 4 s for the connection event; the extra DoEvents
					// lets work queued by the connection run.
					for (int i = 0; i < 200 && !connected; i++)
					{
						Application.DoEvents();
						Thread.Sleep(20);
					}
					Application.DoEvents();
					Assert.IsTrue(FileManager.IsConnected);
					step(form);
					form.CloseProject();
				}
			}
			finally
			{
				FileManager.ConnectionStatusChanged -= onConnection;
				G2Debug.ResetAssertAction();
				// Clearing FileManager's static p4 field keeps this connection from carrying over
				// to later tests.
				typeof(FileManager).GetField("p4", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
				for (int i = 0; i < variables.Length; i++)
				{
					Environment.SetEnvironmentVariable(variables[i], old[i]);
				}
			}
			CollectionAssert.IsEmpty(asserts);
		}

		[Test, Timeout(60000)]
		public void WordExportPerActorGreysTheOtherCharactersAndMarksRecordedLines()
		{
			Directory.CreateDirectory(Path.Combine(root, "Sounds", "English", "Intro"));
			// A file at the sound path of BOB's line in Hello marks it recorded; its content is
			// not read as sound here.
			File.WriteAllText(Path.Combine(root, "Sounds", "English", "Intro", "Hello_BOB_001.wav"), "RIFF");
			string document = Path.Combine(root, "ann.doc");
			// Mono's file dialog opens on the desktop folder, and where there is none it stops at a box.
			Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
			using (var form = new MainForm())
			{
				form.Show();
				form.OpenProject(ScriptPath);
				// Three windows are answered: the actor chooser, the conversation chooser with
				// recorded lines highlighted, and the save dialog given the document path.
				Answering(() => Click(form, "&Tools", "Export to &Word per Actor..."), new Dictionary<string, Action<Form>>
				{
					{ "WordExportPerActor", window =>
						{
							var actors = window.Controls.OfType<ListView>().Single();
							actors.Items["Ann"].Selected = true;
							window.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>().Single(b => b.Text == "OK").PerformClick();
						} },
					{ "ExportWindow", window =>
						{
							var tree = Find<TreeView>(window, "ExportTreeView");
							foreach (var node in AllNodes(tree.Nodes).Where(n => n.Tag is ConversationModel))
							{
								node.Checked = node.Text == "Hello";
							}
							Find<CheckBox>(window, "highlightRecordedLinesCheckBox").Checked = true;
							Find<Button>(window, "ExportSelectionButton").PerformClick();
						} },
					{ "DialogForm", window =>
						{
							// The file dialog's active control is its name box.
							window.ActiveControl.Text = document;
							((Button)window.AcceptButton).PerformClick();
						} },
				});
			}
			string rtf = File.ReadAllText(document);
			// In the color table, \cf and \chcbpat index 0 is the default, 1 green and 2 grey: the
			// actor's own lines keep default text, the recorded line gets a green background, and
			// EVE's lines are grey.
			StringAssert.Contains("\\b\\cf0\\chcbpat0 BOB}", rtf);
			StringAssert.Contains("\\cf0\\chcbpat1 Hello there}", rtf);
			StringAssert.Contains("\\cf2\\chcbpat0 EVE}", rtf);
			StringAssert.Contains("\\cf2\\chcbpat0 Good morning}", rtf);
			StringAssert.Contains("{\\colortbl ;\\red0\\green255\\blue0;\\red128\\green128\\blue128;}", rtf);
			// The empty third item must produce no empty paragraph.
			StringAssert.DoesNotContain(" }", rtf, "no empty paragraph for the empty last line");
		}

		[Test, Timeout(60000)]
		public void ActorDatabaseButtonsGiveACharacterToANewActor()
		{
			bool renameEnabled = false;
			using (var form = new MainForm())
			{
				form.Show();
				form.OpenProject(ScriptPath);
				Answering(() => Click(form, "&Tools", "&Actor Database..."), new Dictionary<string, Action<Form>>
				{
					{ "ActorDBWindow", window =>
						{
							// Add opens the name window, answered with "Kim", so the new actor is
							// in the list when the next line runs.
							Find<Button>(window, "addButton").PerformClick();
							ClickItem(Find<ListView>(window, "ActorListView"), "Kim");
							// Read inside the dialog, where the button's state exists.
							renameEnabled = Find<Button>(window, "renameButton").Enabled;
							ClickItem(Find<ListView>(window, "UnassignedCharactersListView"), "EVE");
							Find<Button>(window, "AddCharacterMappingbutton").PerformClick();
							Find<Button>(window, "buttonOK").PerformClick();
						} },
					{ "ActorNameWindow", window =>
						{
							Find<TextBox>(window, "nameTextBox").Text = "Kim";
							Find<Button>(window, "buttonOK").PerformClick();
						} },
				});
				// Wait with a one-minute limit turns a hung save into a failure instead of a stuck
				// test.
				Assert.IsTrue(form.SaveScriptAsync().Wait(60000), "the project was not saved within a minute");
			}
			Assert.IsTrue(renameEnabled, "Rename is offered for the clicked actor");
			// Reloading from disk shows EVE's new mapping was saved.
			Assert.AreEqual("Kim", new ScriptModel(ScriptPath, new ErrorList()).FindActorForCharacter("EVE").Name);
		}
	}
}
