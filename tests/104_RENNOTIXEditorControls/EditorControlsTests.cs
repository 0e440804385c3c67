/*
 * Checks three editor control helpers. The recent files list is bounded, newest first and
 * case-insensitive, and it saves to and loads from the registry and fills a menu. Dragged resource
 * IDs are filtered by extension. Tree actions expand and collapse a TreeViewAdv. The fixture runs
 * in a single-threaded apartment for the Windows Forms controls and data objects it creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Aga.Controls.Tree;
using Microsoft.Win32;
using NUnit.Framework;
using RENNOTIX.Editor.Controls;
using RENNOTIX.Tools.G2Utility;

namespace Tests.EditorControls
{
    [TestFixture, Apartment(ApartmentState.STA)]
    public class EditorControlsTests
    {
        [Test]
        public void RecentFiles_KeepTheNewestFirstWithoutCaseDuplicatesAndRoundTripThroughTheRegistry()
        {
            // A new key under the current user for each run keeps runs apart. It is deleted in
            // finally with throwOnMissing false, so a failure before Save does not throw a second
            // time.
            string key = @"Software\RENNOTIXTests\RecentFiles" + Guid.NewGuid().ToString("N");
            try
            {
                var recent = new RecentFilesCollection(3);
                recent.Add("a.txt");
                recent.Add("b.txt");
                recent.Add("c.txt");
                // A.TXT matches a.txt without regard to case and moves to the front with the new
                // casing. The list is then A.TXT, c.txt, b.txt, and adding d.txt pushes b.txt out
                // of the three slots.
                recent.Add("A.TXT");
                recent.Add("d.txt");
                CollectionAssert.AreEqual(new[] { "d.txt", "A.TXT", "c.txt" }, recent.Files.ToArray());
                recent.Save(key);
                // Saving clears the changed flag.
                Assert.IsFalse(recent.IsChanged);

                var loaded = new RecentFilesCollection(3);
                loaded.Load(key);
                // Only membership is compared after loading, not order.
                CollectionAssert.AreEquivalent(recent.Files.ToArray(), loaded.Files.ToArray());

                var menu = new ToolStripMenuItem();
                recent.CopyToMenu(menu, (sender, e) => { });
                // Menu items are numbered from 1 with an ampersand mnemonic, in the collection's
                // order.
                CollectionAssert.AreEqual(new[] { "&1 d.txt", "&2 A.TXT", "&3 c.txt" }, menu.DropDownItems.Cast<ToolStripItem>().Select(item => item.Text).ToArray());
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(key, false);
            }
        }

        [Test]
        public void DraggedResourceIDs_AreFilteredByExtension()
        {
            var ids = new List<ResourceID> { new ResourceID("assembly:/a/b.texture"), new ResourceID("assembly:/a/c.entitytemplate") };
            var data = new DataObject();
            data.SetData(typeof(List<ResourceID>), ids);
            var args = new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy);
            var dragged = new List<ResourceID>();

            // Extensions are given without a dot, and only the matching ID is copied out.
            Assert.IsTrue(DragAndDropTools.TryGetResourceIDsFromDragOperation(args, dragged, "entitytemplate"));
            CollectionAssert.AreEqual(new[] { ids[1] }, dragged);
            // When nothing matches the call returns false, and the list is cleared of the earlier
            // result first.
            Assert.IsFalse(DragAndDropTools.TryGetResourceIDsFromDragOperation(args, dragged, "sound"));
            Assert.IsEmpty(dragged);
        }

        [Test]
        public void TreeActions_ExpandSelectedSubtreeAndCollapseAllButTheFirstRootNode()
        {
            CurrentOperations.Initialize();
            var model = new TreeModel();
            var a = new Node("a");
            var b = new Node("b");
            b.Nodes.Add(new Node("c"));
            a.Nodes.Add(b);
            var d = new Node("d");
            d.Nodes.Add(new Node("e"));
            model.Nodes.Add(a);
            model.Nodes.Add(d);
            using (var tree = new TreeViewAdv { Model = model })
            {
                // A new name for each run keeps these actions apart from others registered in the
                // same process.
                var actions = new TreeActions("Tests.TreeActions" + Guid.NewGuid().ToString("N"), "Tree", tree);
                // Single throws if no action, or more than one, has the display name.
                Func<string, RENNOTIX.Tools.ActionSystem.Action> find = name => actions.ActionsRecursive.Single(action => action.DisplayName == name);
                TreeNodeAdv nodeA = tree.Root.Children[0];
                TreeNodeAdv nodeD = tree.Root.Children[1];

                // Expanding the selection is disabled until a node is selected.
                Assert.IsFalse(find("Expand Selected").Enabled);
                tree.SelectedNode = nodeA;
                Assert.IsTrue(find("Expand Selected").Enabled);
                find("Expand Selected").ExecuteOnly();
                // The selected node and its descendants expand, while the other root stays
                // collapsed.
                Assert.IsTrue(nodeA.IsExpanded && nodeA.Children[0].IsExpanded);
                Assert.IsFalse(nodeD.IsExpanded);

                find("Expand All").ExecuteOnly();
                Assert.IsTrue(nodeD.IsExpanded);
                // Collapse All keeps the first root node open but collapses its child and every
                // other root.
                find("Collapse All").ExecuteOnly();
                Assert.IsTrue(nodeA.IsExpanded);
                Assert.IsFalse(nodeA.Children[0].IsExpanded);
                Assert.IsFalse(nodeD.IsExpanded);
            }
        }
    }
}
