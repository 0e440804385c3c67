using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using NUnit.Framework;

namespace Tests.Editor
{
	public partial class EditorTests
	{
		const string LoadActions =
			"luanet.load_assembly('RENNOTIX.Tools.G2Utility')\n" +
			"luanet.load_assembly('RENNOTIX.Tools.ActionSystem')\n" +
			"luanet.load_assembly('Aga.Controls')\n" +
			"luanet.load_assembly('editor64')\n" +
			"local actions = luanet.import_type('RENNOTIX.Tools.G2Utility.Singleton`1[[RENNOTIX.Tools.ActionSystem.ActionManager, RENNOTIX.Tools.ActionSystem]]').Instance\n";

		/// <summary>Places two actors of the example project's Character class from its template.</summary>
		const string PlaceTwoActors =
			"local ResourceID = luanet.import_type('RENNOTIX.Tools.G2Utility.ResourceID')\n" +
			"for i = 1, 2 do luanet.import_type('RENNOTIX.Tools.Editor.EntityActions').CreateEntityInActiveScope('Insert Selected Entity', ResourceID('assembly:/templates/example.template?/actor.entitytemplate'), nil, true) end\n";

		/// <summary>find(control, test): the first control under control, itself included, that passes test.</summary>
		const string FindControl =
			"local function find(control, test)\n" +
			"  if test(control) then return control end\n" +
			"  local e = control.Controls:GetEnumerator()\n" +
			"  while e:MoveNext() do local found = find(e.Current, test) if found then return found end end\n" +
			"end\n";

		/// <summary>The Contract Target ID Resolver's (092) grid, as `grid`.</summary>
		const string ResolverGrid =
			"local grid = luanet.import_type('RENNOTIX.Tools.Editor.MainForm').MainApplicationForm.Controls:Find('ActorTargets', true)[0]\n";

		/// <summary>Saves the copy's window layout with the resolver as the shown tab.</summary>
		static void SaveLayoutShowingTheResolver(string project)
		{
			Directory.CreateDirectory(Path.Combine(project, "settings", "Editor"));
			File.WriteAllText(Path.Combine(project, "settings", "Editor", "XceedDocking.dockconfig"),
				"<DockingWindowsLayout><ToolWindows><ToolWindow key=\"DockKey_EngineView\" /><ToolWindow key=\"DockKey_PropertyView\" />" +
				"<ToolWindow key=\"DockKey_ContractTargetIDResolverView\" selected=\"true\" /></ToolWindows></DockingWindowsLayout>");
		}

		/// <summary>
		/// Runs the script, after LoadActions, on a copy of the example project (the script is made
		/// for the copy's folder, which it may prepare), and deletes the copy.
		/// </summary>
		static string RunLuaOnExampleCopy(Func<string, string> scriptFor)
		{
			string project = Tests.Resource.ResourceProgramRunner.CopyExampleProject();
			try
			{
				return RunLua(LoadActions + scriptFor(project), false, project);
			}
			finally
			{
				Directory.Delete(project, true);
			}
		}

		/// <summary>
		/// Two actors of the example project's Character class placed from its template ("Insert in
		/// Scene") carry the class's CATEGORY from the module info, so Tools > Contract Target ID
		/// Resolver (092) lists them.
		/// </summary>
		[Test]
		public void ContractTargetIDResolverListsPlacedActors()
		{
			string output = RunLuaOnExampleCopy(project =>
				PlaceTwoActors +
				"actions:ClickAction('Tools.ContractTargetIDResolver')\n" +
				"Wait(1000)\n" +
				ResolverGrid +
				"TraceWriteLine('actors listed: ' .. grid.Rows.Count)\n");
			StringAssert.Contains("actors listed: 2", output);
		}

		/// <summary>
		/// An actor name typed into the Contract Target ID Resolver's grid and committed by moving
		/// to another cell is written to the actor, and the grid is rebuilt from it (rebuilt while the
		/// grid was still ending the edit, Mono ended the same edit again and again until the editor
		/// died).
		/// </summary>
		[Test]
		public void ContractTargetIDResolverTakesAnActorNameTypedIntoItsGrid()
		{
			string output = RunLuaOnExampleCopy(project =>
				PlaceTwoActors +
				"actions:ClickAction('Tools.ContractTargetIDResolver')\n" +
				"Wait(1000)\n" +
				ResolverGrid +
				"grid.CurrentCell = grid.Rows[0].Cells[1]\n" +
				"grid:BeginEdit(true)\n" +
				"grid.EditingControl.Text = 'Guard'\n" +
				"grid.CurrentCell = grid.Rows[1].Cells[1]\n" +
				"Wait(1000)\n" +
				"TraceWriteLine('actor named: ' .. tostring(grid.Rows[0].Cells[1].Value))\n");
			StringAssert.Contains("actor named: Guard", output);
		}

		/// <summary>
		/// The editor restores a saved layout in which the resolver was the shown tab while its main
		/// window loads: the resolver is shown again and, told it became visible once the window
		/// shows, lists the actors placed afterwards.
		/// </summary>
		[Test]
		public void ContractTargetIDResolverRestoredFromTheSavedLayoutListsPlacedActors()
		{
			string output = RunLuaOnExampleCopy(project =>
			{
				SaveLayoutShowingTheResolver(project);
				return
					PlaceTwoActors +
					ResolverGrid +
					"TraceWriteLine('actors listed: ' .. grid.Rows.Count)\n";
			});
			StringAssert.Contains("actors listed: 2", output);
		}

		/// <summary>
		/// With the resolver the shown tab of the saved layout, scenes opened one after another as
		/// File > Open opens them (the workspace closes the current document first) are each listed;
		/// the repository service used to ask the resolver to evaluate the ids while it still held
		/// the closed document, which ended the editor.
		/// </summary>
		[Test]
		public void ContractTargetIDResolverShownListsTheActorsOfEachOpenedScene()
		{
			string output = RunLuaOnExampleCopy(project =>
			{
				SaveLayoutShowingTheResolver(project);
				string scenes = Path.Combine(project, "assembly", "scenes");
				File.WriteAllText(Path.Combine(scenes, "other.entity"), File.ReadAllText(Path.Combine(scenes, "example.entity")).Replace(">Guard<", ">Sentry<"));
				return
					ResolverGrid +
					"for _, scene in ipairs({ 'example', 'other' }) do\n" +
					"  luanet.import_type('RENNOTIX.Tools.G2Utility.DisposableSingleton`1[[RENNOTIX.Tools.Editor.Workspace.Workspace, RENNOTIX.Tools.Editor.Workspace]]').Instance:OpenDocument('" + scenes + "/' .. scene .. '.entity', false)\n" +
					"  Wait(500)\n" +
					"  TraceWriteLine('listed: ' .. tostring(grid.Rows[0].Cells[1].Value))\n" +
					"end\n";
			});
			StringAssert.Contains("listed: Guard", output);
			StringAssert.Contains("listed: Sentry", output);
		}

		/// <summary>
		/// View > Properties View on an entity placed from a template: the (Attributes) row, which
		/// has no data type, shows the entity's attributes in its editor, and selecting the row
		/// (its info panel names the row's type) leaves the editor running.
		/// </summary>
		[Test]
		public void PropertiesViewShowsTheAttributesOfAPlacedEntity()
		{
			string output = RunLuaOnExampleCopy(project =>
				"local ResourceID = luanet.import_type('RENNOTIX.Tools.G2Utility.ResourceID')\n" +
				"luanet.import_type('RENNOTIX.Tools.Editor.EntityActions').CreateEntityInActiveScope('Insert Selected Entity', ResourceID('assembly:/templates/example.template?/light.entitytemplate'), nil, true)\n" +
				"SelectedEntities()[0].EntityData.AttributeOverrides:Add('Tag', '2')\n" +
				"actions:ClickAction('View.EntityPropertyEditor')\n" +
				"Wait(1000)\n" +
				FindControl +
				"local form = luanet.import_type('RENNOTIX.Tools.Editor.MainForm').MainApplicationForm\n" +
				"find(form, function(c) return c:GetType().Name == 'EntityPropertyGridControl' end):SelectProperty('(Attributes)')\n" +
				"Wait(500)\n" +
				"TraceWriteLine('attributes shown: ' .. tostring(find(form, function(c) return c.Text == 'Tag(2)' end) ~= nil))\n");
			StringAssert.Contains("attributes shown: true", output);
		}

		/// <summary>
		/// View > Properties View on an entity placed from a template: the (Aspects) row, of the
		/// array type TArray<ZResourceID> that the type-info packer instantiates from the base
		/// module's TArray, shows the entity's types instead of "TypeInfo not found!!!", and a key
		/// typed into it (WM_CHAR 'x' to the box) leaves its text and the editor as they were.
		/// </summary>
		[Test]
		public void PropertiesViewShowsTheAspectsOfAPlacedEntity()
		{
			string output = RunLuaOnExampleCopy(project =>
				"local ResourceID = luanet.import_type('RENNOTIX.Tools.G2Utility.ResourceID')\n" +
				"luanet.import_type('RENNOTIX.Tools.Editor.EntityActions').CreateEntityInActiveScope('Insert Selected Entity', ResourceID('assembly:/templates/example.template?/light.entitytemplate'), nil, true)\n" +
				"actions:ClickAction('View.EntityPropertyEditor')\n" +
				"Wait(1000)\n" +
				"local aspects = luanet.import_type('RENNOTIX.Tools.G2Utility.AspectUtil').GetAspectsDisplayString(SelectedEntities()[0].TypeResource)\n" +
				FindControl +
				"local form = luanet.import_type('RENNOTIX.Tools.Editor.MainForm').MainApplicationForm\n" +
				"local box = find(form, function(c) return c.Text == aspects and c.Enabled end)\n" +
				"box:Focus()\n" +
				"luanet.load_assembly('System.Windows.Forms')\n" +
				"local IntPtr, typed = luanet.import_type('System.IntPtr'), luanet.import_type('System.Array').CreateInstance(luanet.ctype(luanet.import_type('System.Object')), 1)\n" +
				"typed[0] = luanet.import_type('System.Windows.Forms.Message').Create(box.Handle, 0x0102, IntPtr(120), IntPtr.Zero)\n" +
				"box:GetType():GetMethod('WndProc', luanet.enum(luanet.import_type('System.Reflection.BindingFlags'), 'NonPublic, Instance')):Invoke(box, typed)\n" +
				"TraceWriteLine('aspects shown: ' .. tostring(box.Text == aspects))\n");
			StringAssert.Contains("aspects shown: true", output);
		}

		/// <summary>
		/// The Entities browser, once filled, takes the types the resource server's scanner reports
		/// afterwards (as on the first start of a project, where the scan ends after the browser has
		/// loaded): a template collection added to the project is listed without a restart.
		/// </summary>
		[Test]
		public void EntitiesBrowserListsTheTypesScannedAfterItLoaded()
		{
			string output = RunLuaOnExampleCopy(project =>
				"local browser = luanet.import_type('RENNOTIX.Tools.Editor.Views.Entities.EntityViewActions')\n" +
				"local TreePath = luanet.import_type('Aga.Controls.Tree.TreePath')\n" +
				"local function listed(nodes, path)\n" +
				"  local e = nodes:GetEnumerator()\n" +
				"  while e:MoveNext() do if e.Current.TypePath == path or listed(e.Current.Children, path) then return true end end\n" +
				"  return false\n" +
				"end\n" +
				"actions:ClickAction('View.EntitiesBrowser')\n" +
				"for i = 1, 1200 do if browser.Model ~= nil and listed(browser.Model:GetChildren(TreePath.Empty), 'templates.example.Light') then break end Wait(100) end\n" +
				"luanet.import_type('System.IO.File').Copy('" + project + "/assembly/templates/example.template', '" + project + "/assembly/templates/more.template')\n" +
				"for i = 1, 1200 do if listed(browser.Model:GetChildren(TreePath.Empty), 'templates.more.Light') then TraceWriteLine('more listed') break end Wait(100) end\n");
			StringAssert.Contains("more listed", output);
		}

		/// <summary>
		/// View > Scene View with its Entities tab shown (`page`, its tree `types`), the scene tree as
		/// `scene`; walk(node, visit) visits the nodes below node until visit returns something;
		/// step(name) adds the scene tree (selected nodes marked *) and the selected entities to
		/// `steps`; insert(name) selects the template root in the Entities tab and inserts it.
		/// </summary>
		const string SceneViewSteps =
			FindControl +
			"local form = luanet.import_type('RENNOTIX.Tools.Editor.MainForm').MainApplicationForm\n" +
			"actions:ClickAction('View.SceneView')\n" +
			"local page = find(form, function(c) return c:GetType().Name == 'TabPage' and c.Text == 'Entities' end)\n" +
			"page.Parent.SelectedTab = page\n" +
			"local types = find(page, function(c) return c:GetType().Name == 'TreeViewAdv' end)\n" +
			"local scene = find(form.SceneView, function(c) return c:GetType().Name == 'TreeViewAdv' end)\n" +
			"local function walk(node, visit)\n" +
			"  local e = node.Children:GetEnumerator()\n" +
			"  while e:MoveNext() do local found = visit(e.Current) or walk(e.Current, visit) if found then return found end end\n" +
			"end\n" +
			"local steps = ''\n" +
			"local function step(name)\n" +
			"  steps = steps .. name .. ':'\n" +
			"  walk(scene.Root, function(n) steps = steps .. ' ' .. string.rep('.', n.Level - 1) .. n.Tag.Entity.Name .. (n.IsSelected and '*' or '') end)\n" +
			"  local e = SelectedEntities():GetEnumerator()\n" +
			"  steps = steps .. ', selected'\n" +
			"  while e:MoveNext() do steps = steps .. ' ' .. e.Current.Name end\n" +
			"  steps = steps .. '; '\n" +
			"end\n" +
			"local function insert(name)\n" +
			"  local node\n" +
			"  for i = 1, 600 do\n" +
			"    node = walk(types.Root, function(n) n:Expand() return n.Tag.TypePath == 'templates.example.' .. name and n end)\n" +
			"    if node then break end Wait(100)\n" +
			"  end\n" +
			"  types.SelectedNode = node\n" +
			"  actions:ClickAction('EntityViewActions.InsertSelected')\n" +
			"  step('insert ' .. name)\n" +
			"end\n";

		/// <summary>Prints the command history, newest first, as `history: <names>;`.</summary>
		const string PrintHistory =
			"luanet.load_assembly('RENNOTIX.Tools.CommandSystem')\n" +
			"local history = luanet.import_type('RENNOTIX.Tools.CommandSystem.CommandManager').GetCommandContext().UndoStack:GetEnumerator()\n" +
			"steps = 'history:'\n" +
			"while history:MoveNext() do steps = steps .. ' ' .. history.Current.CommandName end\n" +
			"TraceWriteLine(steps .. ';')\n";

		/// <summary>
		/// Entities tab > Insert in Scene of Light and then of Room, the Scene view being the active
		/// window, puts Room under the selected Light; Edit > Undo twice and Redo twice step the
		/// scene tree and the selection back and forth (the graph, which does not show Room,
		/// answered the selection it was given with a selection command of its own, selecting
		/// nothing, inside the insert and again while the insert was undone; that command's undo
		/// brought the removed Room back into the selection and ended the editor). Then Actor from
		/// View > Entities Browser (at the top level), a click on Room in the scene tree and Composite
		/// under it undo five times and redo five times, adding no command (the tree, reloaded for a
		/// redone entity, reported its kept selection as changed, and the scene view answered with a
		/// Select entities command, which cleared the rest of the redo list); a redone insert selects
		/// its entity beside the selection, as 108's restore data does.
		/// </summary>
		[Test]
		public void UndoAndRedoOfAnEntityInsertedUnderTheSelectedOne()
		{
			string output = RunLuaOnExampleCopy(project =>
				SceneViewSteps +
				"insert('Light') insert('Room')\n" +
				"for _, name in ipairs({ 'Undo', 'Undo', 'Redo', 'Redo' }) do actions:ClickAction('Edit.' .. name) step(name) end\n" +
				"actions:ClickAction('View.EntitiesBrowser') insert('Actor') actions:ClickAction('View.SceneView')\n" +
				"scene.SelectedNode = walk(scene.Root, function(n) return n.Tag.Entity.Name == 'Room' and n end)\n" +
				"step('click Room')\n" +
				"page.Parent.SelectedTab = page insert('Composite')\n" +
				"for i = 1, 10 do actions:ClickAction(i > 5 and 'Edit.Redo' or 'Edit.Undo') step(i > 5 and 'Redo' or 'Undo') end\n" +
				"TraceWriteLine('steps: ' .. steps)\n" +
				PrintHistory);
			StringAssert.Contains("steps: insert Light: Scene .Light*, selected Light; insert Room: Scene .Light ..Room*, selected Room; " +
				"Undo: Scene .Light, selected; Undo: Scene, selected; Redo: Scene .Light, selected; Redo: Scene .Light ..Room*, selected Room; " +
				"insert Actor: Scene .Actor* .Light ..Room, selected Actor; click Room: Scene .Actor .Light ..Room*, selected Room; " +
				"insert Composite: Scene .Actor .Light ..Room ...Composite*, selected Composite; Undo: Scene .Actor .Light ..Room, selected; " +
				"Undo: Scene .Actor* .Light ..Room, selected Actor; Undo: Scene .Light ..Room, selected; Undo: Scene .Light, selected; Undo: Scene, selected; " +
				"Redo: Scene .Light, selected; Redo: Scene .Light ..Room*, selected Room; Redo: Scene .Actor* .Light ..Room*, selected Room Actor; " +
				"Redo: Scene .Actor .Light ..Room*, selected Room; Redo: Scene .Actor .Light ..Room* ...Composite*, selected Room Composite; ", output);
			StringAssert.Contains("history: Insert Selected Entity Select entities Insert Selected Entity Insert Selected Entity Insert Selected Entity;", output);
		}

		/// <summary>
		/// Light, Room under it, a click on Room, Actor from View > Entities Browser (at the top
		/// level) and Crowd under it; Edit > Undo five times, Redo three times (Room selected),
		/// Light collapsed as its [-] does, and Redo twice bring Actor and Crowd back, adding no
		/// command (the tree, reloaded for the redone Actor, restored the selected nodes under
		/// expanded ones only and reported Room's loss; the scene view answered with a Select
		/// entities command, which cleared the rest of the redo list).
		/// </summary>
		[Test]
		public void RedoWithTheSelectedEntityUnderACollapsedOne()
		{
			string output = RunLuaOnExampleCopy(project =>
				SceneViewSteps +
				"insert('Light') insert('Room')\n" +
				"scene.SelectedNode = walk(scene.Root, function(n) return n.Tag.Entity.Name == 'Room' and n end)\n" +
				"actions:ClickAction('View.EntitiesBrowser') insert('Actor') actions:ClickAction('View.SceneView')\n" +
				"page.Parent.SelectedTab = page insert('Crowd')\n" +
				"for i = 1, 8 do actions:ClickAction(i > 5 and 'Edit.Redo' or 'Edit.Undo') end\n" +
				"walk(scene.Root, function(n) return n.Tag.Entity.Name == 'Light' and n end).IsExpanded = false\n" +
				"actions:ClickAction('Edit.Redo') actions:ClickAction('Edit.Redo') step('Redo')\n" +
				"TraceWriteLine('steps: ' .. steps)\n" +
				PrintHistory);
			StringAssert.Contains("insert Crowd: Scene .Actor ..Crowd* .Light ..Room, selected Crowd; Redo: Scene .Actor ..Crowd* .Light ..Room*, selected Room Crowd; ", output);
			StringAssert.Contains("history: Insert Selected Entity Insert Selected Entity Select entities Insert Selected Entity Insert Selected Entity;", output);
		}

		/// <summary>
		/// View > Properties View with Crowd and then Composite inserted from the Entities tab and
		/// selected in turn in the scene tree: each row's value editor lies in the Value column of
		/// its own row, as the grid lays out its rows and columns (175's ControlUtil.SetWindowPos
		/// moved an editor with a handle through user32, which moves nothing under Mono, so the
		/// editors kept their first places and pooled ones those of the earlier entity's rows).
		/// </summary>
		[Test]
		public void PropertiesViewPlacesTheEditorsOfEachSelectedEntityInTheirRows()
		{
			string output = RunLuaOnExampleCopy(project =>
				SceneViewSteps +
				"actions:ClickAction('View.EntityPropertyEditor')\n" +
				"insert('Crowd') insert('Composite')\n" +
				"local grid = find(form, function(c) return c:GetType().Name == 'EntityPropertyGridControlValueEditorControl' end)\n" +
				"local flags = luanet.enum(luanet.import_type('System.Reflection.BindingFlags'), 'NonPublic, Instance')\n" +
				"for _, name in ipairs({ 'Crowd', 'Composite' }) do\n" +
				"  scene.SelectedNode = walk(scene.Root, function(n) return n.Tag.Entity.Name == name and n end)\n" +
				"  Wait(1000)\n" +
				"  local column = grid:GetType().BaseType:GetProperty('EditColumnRect', flags):GetValue(grid)\n" +
				"  local rows = grid:GetType().BaseType:GetField('visibleRows', flags):GetValue(grid):GetEnumerator()\n" +
				"  local placed, misplaced = 0, ''\n" +
				"  while rows:MoveNext() do\n" +
				"    local row = rows.Current\n" +
				"    if row.IsNode and row.Node.EditControl ~= nil and row.Node.EditControl.Visible then\n" +
				"      local b = row.Node.EditControl.Bounds\n" +
				"      if b.X == column.X and b.Y == column.Y + row.Y - grid.ScrollPos.Y and b.Width == column.Width - 1 and b.Height == row.Node.Height - 1 then placed = placed + 1 else misplaced = misplaced .. ' ' .. row.Node.Data.Name end\n" +
				"    end\n" +
				"  end\n" +
				"  TraceWriteLine(name .. ': ' .. placed .. ' placed, misplaced' .. misplaced .. ';')\n" +
				"end\n");
			StringAssert.Contains("Crowd: 9 placed, misplaced;", output);
			StringAssert.Contains("Composite: 5 placed, misplaced;", output);
		}

		/// <summary>
		/// View > Properties View on Actor, inserted after Room from the Entities tab: "..." of its
		/// m_rTarget row (ZEntityRef, 147's EntityReference) opens the reference view, Room picked
		/// there with Add and Close shows in the row, and File > Save As Scene... (its dialog given a
		/// file of the copy) writes it. The row had no "...", the view ended the editor without its
		/// resources, and its column fit asserted under Mono.
		/// </summary>
		[Test]
		public void PropertiesViewPicksAReferenceThatTheSavedSceneHolds()
		{
			string output = RunLuaOnExampleCopy(project =>
				SceneViewSteps +
				"actions:ClickAction('View.EntityPropertyEditor')\n" +
				"insert('Room') insert('Actor')\n" +
				"Wait(1000)\n" +
				"local row = find(form, function(c) return c:GetType().Name == 'InlinePropertyEditorPanel' and c.Target ~= nil and c.Target.Name == 'm_rTarget' end)\n" +
				"row.Controls:Find('externalEditorButton', true)[0]:PerformClick()\n" +
				"luanet.load_assembly('System.Windows.Forms')\n" +
				"local forms = luanet.import_type('System.Windows.Forms.Application').OpenForms\n" +
				"local view = forms[forms.Count - 1]\n" +
				"local tree = view.Controls:Find('treeView', true)[0]\n" +
				"tree.SelectedNode = walk(tree.Root, function(n) return n.Tag.Text == 'Room' and n end)\n" +
				"for _, name in ipairs({ 'buttonAdd', 'btnClose' }) do view.Controls:Find(name, true)[0]:PerformClick() end\n" +
				"TraceWriteLine('row shows: ' .. find(row, function(c) return c:GetType().Name == 'TextBox' end).Text)\n" +
				"local saved = '" + project + "/assembly/scenes/picked.entity'\n" +
				"answer = luanet.import_type('System.Windows.Forms.Timer')()\n" +
				"answer.Tick:Add(function()\n" +
				"  local dialog = forms[forms.Count - 1]\n" +
				"  local name = dialog.Modal and find(dialog, function(c) return c.Text == 'Untitled' end)\n" +
				"  if name then answer:Stop() name.Text = saved find(dialog, function(c) return c.Text == 'Save' end):PerformClick() end\n" +
				"end)\n" +
				"answer:Start()\n" +
				"actions:ClickAction('File.SaveAsScene')\n" +
				"local room = walk(scene.Root, function(n) return n.Tag.Entity.Name == 'Room' and n end).Tag.Entity.ID:ToString()\n" +
				"TraceWriteLine('saved: ' .. (luanet.import_type('System.IO.File').ReadAllText(saved):match('<Property Name=\"m_rTarget\"[^\\n]*'):gsub(room, 'Room')))\n");
			StringAssert.Contains("row shows: Room", output);
			StringAssert.Contains("saved: <Property Name=\"m_rTarget\" Type=\"RENNOTIX.Tools.EntityModel.EntityReference\">Room/</Property>", output);
		}

		/// <summary>
		/// An Actor placed in the opened example scene, resized as the graph view does (its
		/// GraphExpandedSize, 150's SizeD), gets an item in m_aColors (an array of an
		/// enum, held as 149's SerializedValue) from its add button in View > Properties View; after
		/// File > Save All the scene opens again with that item in the Actor's m_aColors (the value
		/// was written as its class name, and the scene then failed to open: "Failed to load
		/// document. TypeConverter cannot convert from System.String.").
		/// </summary>
		[Test]
		public void ArrayOfEnumSetInThePropertiesViewIsSavedAndOpenedAgain()
		{
			string output = RunLuaOnExampleCopy(project =>
				"local workspace = luanet.import_type('RENNOTIX.Tools.G2Utility.DisposableSingleton`1[[RENNOTIX.Tools.Editor.Workspace.Workspace, RENNOTIX.Tools.Editor.Workspace]]').Instance\n" +
				"workspace:OpenDocument('" + project + "/assembly/scenes/example.entity', false)\n" +
				"local ResourceID = luanet.import_type('RENNOTIX.Tools.G2Utility.ResourceID')\n" +
				"luanet.import_type('RENNOTIX.Tools.Editor.EntityActions').CreateEntityInActiveScope('Insert Selected Entity', ResourceID('assembly:/templates/example.template?/actor.entitytemplate'), nil, true)\n" +
				"luanet.load_assembly('RENNOTIX.Editor.EntityCommands')\n" +
				"luanet.import_type('RENNOTIX.Editor.EntityCommands.CoreEntityCommands').SetExtraData('Resized entity in graph', SelectedEntities()[0], 'GraphExpandedSize', luanet.import_type('RENNOTIX.Tools.G2Utility.SizeD')(324, 224))\n" +
				"actions:ClickAction('View.EntityPropertyEditor')\n" +
				"Wait(1000)\n" +
				FindControl +
				"local form = luanet.import_type('RENNOTIX.Tools.Editor.MainForm').MainApplicationForm\n" +
				"find(find(form, function(c) return c:GetType().Name == 'ArrayEditorControl' end), function(c) return c.Name == 'addButton' end):PerformClick()\n" +
				"local saved = SelectedEntities()[0].EntityData:GetPropertyValue('m_aColors')\n" +
				"actions:ClickAction('File.Save')\n" +
				"TraceWriteLine('opened again: ' .. tostring(workspace:OpenDocument('" + project + "/assembly/scenes/example.entity', false)))\n" +
				"local e = Entities():GetEnumerator()\n" +
				"while e:MoveNext() do local v = e.Current.EntityData:GetPropertyValue('m_aColors') if v then TraceWriteLine('m_aColors: ' .. v.Content .. ', as saved: ' .. tostring(v:Equals(saved))) end end\n");
			StringAssert.Contains("opened again: true", output);
			StringAssert.Contains("m_aColors: <i>Red</i>, as saved: true", output);
		}

		/// <summary>
		/// Actor placed in the opened example scene: Green picked in the combo of the item that its
		/// m_aColors' add button gives in View > Properties View shows in the row, and File > Save
		/// writes it (192's EnumPropertyEditor listed no items).
		/// </summary>
		[Test]
		public void EnumItemPickedInThePropertiesViewIsSaved()
		{
			string output = RunLuaOnExampleCopy(project =>
				"luanet.import_type('RENNOTIX.Tools.G2Utility.DisposableSingleton`1[[RENNOTIX.Tools.Editor.Workspace.Workspace, RENNOTIX.Tools.Editor.Workspace]]').Instance:OpenDocument('" + project + "/assembly/scenes/example.entity', false)\n" +
				"luanet.import_type('RENNOTIX.Tools.Editor.EntityActions').CreateEntityInActiveScope('Insert Selected Entity', luanet.import_type('RENNOTIX.Tools.G2Utility.ResourceID')('assembly:/templates/example.template?/actor.entitytemplate'), nil, true)\n" +
				"actions:ClickAction('View.EntityPropertyEditor')\n" +
				"Wait(1000)\n" +
				FindControl +
				"local form = luanet.import_type('RENNOTIX.Tools.Editor.MainForm').MainApplicationForm\n" +
				"find(find(form, function(c) return c:GetType().Name == 'ArrayEditorControl' end), function(c) return c.Name == 'addButton' end):PerformClick()\n" +
				"local combo = find(form, function(c) return c:GetType().Name == 'NoWheelComboBox' end)\n" +
				"combo.SelectedIndex = 1\n" +
				"actions:ClickAction('File.Save')\n" +
				"TraceWriteLine('row shows ' .. combo.Text .. ', saved: ' .. luanet.import_type('System.IO.File').ReadAllText('" + project + "/assembly/scenes/example.entity'):match('<Property Name=\"m_aColors\"[^\\n]*'))\n");
			StringAssert.Contains("row shows Green, saved: <Property Name=\"m_aColors\" Type=\"RENNOTIX.Tools.Exchange.SerializedValue\">tarray&lt;eexamplecolor&gt;|&lt;i&gt;Green&lt;/i&gt;</Property>", output);
		}

		/// <summary>
		/// The Scene view's search box with "gu" on the example scene: the list's Path column shows
		/// each found entity's path from the scene's top (it showed the type name of TreePath).
		/// </summary>
		[Test]
		public void SceneViewSearchListShowsThePathsOfTheFoundEntities()
		{
			string output = RunLuaOnExampleCopy(project =>
				"LoadScene('scenes/example.entity')\n" +
				FindControl +
				"actions:ClickAction('View.SceneView')\n" +
				"local extend = find(luanet.import_type('RENNOTIX.Tools.Editor.MainForm').MainApplicationForm.SceneView, function(c) return c:GetType().Name == 'TreeViewExtend' end)\n" +
				"extend.Controls:Find('menuStrip', true)[0].Items:Find('searchCombo', true)[0].Text = 'gu'\n" +
				"extend:UpdateSearch()\n" +
				"local list, paths = extend.Controls:Find('resultListView', true)[0], 'paths:'\n" +
				"local e = list.DataSource:GetEnumerator()\n" +
				"while e:MoveNext() do paths = paths .. ' ' .. list.ColumnsProvider:GetColumns(e.Current)[1] end\n" +
				"TraceWriteLine(paths)\n");
			StringAssert.Contains("paths: Scene/Config Scene/Guard Scene/Guide", output);
		}

		[DllImport("libX11.so.6")] internal static extern IntPtr XOpenDisplay(string name);
		[DllImport("libX11.so.6")] internal static extern int XFlush(IntPtr display);
		[DllImport("libX11.so.6")] internal static extern int XCloseDisplay(IntPtr display);
		[DllImport("libXtst.so.6")] internal static extern int XTestFakeMotionEvent(IntPtr display, int screen, int x, int y, UIntPtr delay);
		[DllImport("libXtst.so.6")] internal static extern int XTestFakeButtonEvent(IntPtr display, uint button, bool press, UIntPtr delay);
		[DllImport("libXtst.so.6")] internal static extern int XTestFakeKeyEvent(IntPtr display, uint keycode, bool press, UIntPtr delay);
		[DllImport("libX11.so.6")] internal static extern byte XKeysymToKeycode(IntPtr display, UIntPtr keysym);
		[DllImport("libX11.so.6")] internal static extern UIntPtr XStringToKeysym(string name);

		/// <summary>Moves the pointer to the screen point and clicks the button there (XTest).</summary>
		internal static void ClickAt(IntPtr display, int x, int y, uint button)
		{
			XTestFakeMotionEvent(display, -1, x, y, UIntPtr.Zero);
			XTestFakeButtonEvent(display, button, true, UIntPtr.Zero);
			XTestFakeButtonEvent(display, button, false, UIntPtr.Zero);
			XFlush(display);
		}

		/// <summary>Presses and releases each key, named as X names its keysyms (XTest).</summary>
		internal static void PressKeys(IntPtr display, IEnumerable<string> keys)
		{
			foreach (string key in keys)
			{
				uint keycode = XKeysymToKeycode(display, XStringToKeysym(key));
				XTestFakeKeyEvent(display, keycode, true, UIntPtr.Zero);
				XTestFakeKeyEvent(display, keycode, false, UIntPtr.Zero);
				XFlush(display);
				Thread.Sleep(30);
			}
		}

		/// <summary>
		/// Tools > Shader Editor: a node dragged with the mouse (XTest) from the palette onto the
		/// pixel shader graph is added to the document and the graph at the drop point (the graph
		/// control left its AllowDrop off, so Mono's drag and drop never delivered the drop).
		/// </summary>
		[Test]
		public void ShaderEditorAddsANodeDraggedFromThePaletteOntoTheGraph()
		{
			string points = Path.Combine(Path.GetTempPath(), "editor-drag-" + Guid.NewGuid().ToString("N"));
			Task<string> editor = Task.Run(() => RunLuaOnExampleCopy(project =>
				FindControl +
				"luanet.load_assembly('System.Drawing')\n" +
				"local Point, PointF = luanet.import_type('System.Drawing.Point'), luanet.import_type('System.Drawing.PointF')\n" +
				"local form = luanet.import_type('RENNOTIX.Tools.Editor.MainForm').MainApplicationForm\n" +
				"form:BringToFront()\n" +
				"actions:ClickAction('MaterialEditor.ShaderEditor')\n" +
				"Wait(1000)\n" +
				"local editor = find(form, function(c) return c:GetType().Name == 'MaterialClassEditor' end)\n" +
				"local graph = find(editor, function(c) return c:GetType().Name == 'GraphControl' and c.Visible end)\n" +
				"local palette = find(editor, function(c) return c:GetType().Name == 'TreeViewAdv' and c.Visible end)\n" +
				"palette:ExpandAll()\n" +
				"local y = 1 while palette:GetNodeAt(Point(5, y)).Tag.Text ~= 'Tint' do y = y + 4 end y = y + 6\n" +
				"local from, to = palette:PointToScreen(Point(60, y)), graph:PointToScreen(Point(math.floor(graph.Width / 2), math.floor(graph.Height / 2)))\n" +
				"Wait(1000)\n" +
				"luanet.import_type('System.IO.File').WriteAllText('" + points + ".tmp', from.X .. ' ' .. from.Y .. ' ' .. to.X .. ' ' .. to.Y)\n" +
				"luanet.import_type('System.IO.File').Move('" + points + ".tmp', '" + points + "')\n" +
				"local nodes = editor.Document.NodeElements\n" +
				"local count = nodes.Count\n" +
				"for i = 1, 300 do if nodes.Count > count then break end Wait(100) end\n" +
				"local node, at = nodes[nodes.Count - 1], graph:ConvertViewToAbs(PointF(math.floor(graph.Width / 2), math.floor(graph.Height / 2)))\n" +
				"TraceWriteLine(string.format('dropped %s at %.0f,%.0f of %.0f,%.0f, shown %s', node.Name, node.Position.X, node.Position.Y, at.X, at.Y, tostring(graph:FindElementFromTag(node) ~= nil)))\n"));
			try
			{
				for (int i = 0; i < 1800 && !File.Exists(points) && !editor.IsCompleted; i++)
					Thread.Sleep(100);
				Assert.IsTrue(File.Exists(points), "the shader editor was not shown: " + (editor.IsCompleted ? editor.Result : ""));
				int[] p = File.ReadAllText(points).Split(' ').Select(int.Parse).ToArray();
				IntPtr display = XOpenDisplay(null);
				Action<int, int> move = (x, y) => { XTestFakeMotionEvent(display, -1, x, y, UIntPtr.Zero); XFlush(display); Thread.Sleep(150); };
				Action<bool> button = press => { XTestFakeButtonEvent(display, 1, press, UIntPtr.Zero); XFlush(display); Thread.Sleep(300); };
				move(p[0], p[1]);
				button(true);
				for (int i = 1; i <= 10; i++)
					move(p[0] + (p[2] - p[0]) * i / 10, p[1] + (p[3] - p[1]) * i / 10);
				button(false);
				XCloseDisplay(display);
				StringAssert.IsMatch(@"dropped Tint_01 at (\S+) of \1, shown true", editor.Result);
			}
			finally
			{
				File.Delete(points);
			}
		}

		/// <summary>
		/// An Actor whose m_rTarget refers to a placed Room, View > Graph View: the reference is a
		/// link from the Actor's bottom pin; the pointer (XTest) on that pin gives its tooltip and a
		/// right click its menu with "Edit Reference..." (GraphBinder took top pins for properties,
		/// so the tooltip and the menu asserted "Only top pins are based on entity properties.").
		/// </summary>
		[Test]
		public void GraphViewShowsAReferencePinsTooltipAndMenu()
		{
			string point = Path.Combine(Path.GetTempPath(), "editor-pin-" + Guid.NewGuid().ToString("N"));
			Task<string> editor = Task.Run(() => RunLuaOnExampleCopy(project =>
				FindControl +
				"luanet.load_assembly('System.Drawing') luanet.load_assembly('RENNOTIX.Editor.EntityCommands') luanet.load_assembly('RENNOTIX.Tools.EntityModel')\n" +
				"local ResourceID, Point = luanet.import_type('RENNOTIX.Tools.G2Utility.ResourceID'), luanet.import_type('System.Drawing.Point')\n" +
				"local function place(name) luanet.import_type('RENNOTIX.Tools.Editor.EntityActions').CreateEntityInActiveScope('Insert Selected Entity', ResourceID('assembly:/templates/example.template?/' .. name .. '.entitytemplate'), nil, true) return SelectedEntities()[0] end\n" +
				"local room, actor = place('room'), place('actor')\n" +
				"luanet.import_type('RENNOTIX.Editor.EntityCommands.CoreEntityCommands').SetProperty(actor, 'm_rTarget', luanet.import_type('RENNOTIX.Tools.EntityModel.EntityReference')(room.ID))\n" +
				"local form = luanet.import_type('RENNOTIX.Tools.Editor.MainForm').MainApplicationForm\n" +
				"form:BringToFront()\n" +
				"actions:ClickAction('View.GraphView')\n" +
				"Wait(1000)\n" +
				"local flags = luanet.enum(luanet.import_type('System.Reflection.BindingFlags'), 'NonPublic, Instance')\n" +
				"local graph = find(form.GraphView, function(c) return c:GetType().Name == 'GraphControl' end)\n" +
				"local args = luanet.import_type('System.Array').CreateInstance(luanet.ctype(luanet.import_type('System.Object')), 1)\n" +
				"args[0] = form.GraphView:GetType():GetField('graphBinder', flags):GetValue(form.GraphView):GetGraphElementFromEntity(actor)\n" +
				"local gadget = graph:GetType():GetMethod('GetElementGadget', flags):Invoke(graph, args)\n" +
				"local pins, pin = gadget:GetType():GetField('pinGadgets', flags):GetValue(gadget):GetEnumerator()\n" +
				"while pins:MoveNext() do if pins.Current.Pin.Tag == 'm_rTarget' then pin = pins.Current end end\n" +
				"TraceWriteLine('m_rTarget pin linked ' .. tostring(pin.Pin.IsConnected))\n" +
				"local at = graph:PointToScreen(Point(math.floor((pin.MidPoint.X - graph.TopLeftViewPos.X) * graph.ViewScale), math.floor((pin.MidPoint.Y - graph.TopLeftViewPos.Y) * graph.ViewScale)))\n" +
				"luanet.import_type('System.IO.File').WriteAllText('" + point + ".tmp', at.X .. ' ' .. at.Y)\n" +
				"luanet.import_type('System.IO.File').Move('" + point + ".tmp', '" + point + "')\n" +
				"local tip for i = 1, 300 do tip = graph:GetType():GetField('shownToolTip', flags):GetValue(graph) if tip then break end Wait(100) end\n" +
				"local toolTip = graph:GetType():GetField('toolTip', flags):GetValue(graph)\n" +
				"local window = toolTip:GetType():GetField('tooltip_window', flags):GetValue(toolTip)\n" +
				"TraceWriteLine('tooltip: ' .. tostring(window.Visible and window.Text))\n" +
				"local menu = form.GraphView:GetType():GetField('pinContextMenuStrip', flags):GetValue(form.GraphView)\n" +
				"for i = 1, 300 do if menu.Visible then break end Wait(100) end\n" +
				"local items, shown = menu.Items:GetEnumerator(), 'menu:'\n" +
				"while items:MoveNext() do if items.Current.Visible then shown = shown .. ' ' .. items.Current.Text end end\n" +
				"TraceWriteLine(shown)\n"));
			try
			{
				for (int i = 0; i < 1800 && !File.Exists(point) && !editor.IsCompleted; i++)
					Thread.Sleep(100);
				Assert.IsTrue(File.Exists(point), "the graph view was not shown: " + (editor.IsCompleted ? editor.Result : ""));
				int[] p = File.ReadAllText(point).Split(' ').Select(int.Parse).ToArray();
				IntPtr display = XOpenDisplay(null);
				XTestFakeMotionEvent(display, -1, p[0], p[1], UIntPtr.Zero);
				XFlush(display);
				Thread.Sleep(2000);
				XTestFakeButtonEvent(display, 3, true, UIntPtr.Zero);
				XTestFakeButtonEvent(display, 3, false, UIntPtr.Zero);
				XCloseDisplay(display);
				StringAssert.Contains("m_rTarget pin linked true", editor.Result);
				StringAssert.Contains("tooltip: m_rTarget: ", editor.Result);
				StringAssert.Contains("CONNECTED TO: Room", editor.Result);
				StringAssert.Contains(" Edit Reference...", editor.Result);
			}
			finally
			{
				File.Delete(point);
			}
		}
	}
}
