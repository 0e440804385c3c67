/*
 * Checks the shared entity list manager and its numbered list slots. One test saves a slot to a
 * file, loads it into another slot and checks that ListChanged names that slot and that every
 * field survives. The other removes items with errors and then named items from a slot. The tests
 * use different slot numbers on the one shared manager.
 */
using System.IO;
using System.Linq;
using NUnit.Framework;
using RENNOTIX.Editor.EntityListModel;
using RENNOTIX.Tools.G2Utility;

namespace Tests.EntityListWindows
{
    [TestFixture]
    public class EntityListManagerTests
    {
        private static EntityListItem Item(string id, string errors)
        {
            // Items differ only in ID, path, type, comments and errors; the scene and storing file
            // are the same for all.
            return new EntityListItem(new EntityID(id), "Root/" + id, new ResourceID("[assets:/types/" + id + ".type]"),
                new ResourceID("[assets:/scenes/a.entity]"), new ResourceID("[assets:/scenes/b.brick]"), "note " + id, errors, null);
        }

        [Test]
        public void SaveList_ThenLoadList_RestoresTheItemsInAnotherList()
        {
            var manager = EntityListManager.Instance;
            manager.SetList(0, new[] { Item("e1", ""), Item("e2", "broken") });
            // The temporary file is deleted in finally even when an assertion fails.
            string file = Path.Combine(Path.GetTempPath(), "EntityListManagerTests.entitylist");
            try
            {
                manager.SaveList(0, file);
                int changed = -1;
                // The handler records the slot index it is given. It is removed right after
                // loading so the shared manager keeps no handler from this test.
                EntityListEventHandler handler = index => changed = index;
                manager.ListChanged += handler;
                manager.LoadList(1, file);
                manager.ListChanged -= handler;

                Assert.AreEqual(1, changed);
                var loaded = manager.GetList(1).ToList();
                Assert.AreEqual(2, loaded.Count);
                // The second item checks that order is kept and that every stored field survives
                // the round trip.
                Assert.AreEqual(new EntityID("e2"), loaded[1].EntityID);
                Assert.AreEqual("Root/e2", loaded[1].EntityPath);
                Assert.AreEqual(new ResourceID("[assets:/types/e2.type]"), loaded[1].TypeResourceID);
                Assert.AreEqual(new ResourceID("[assets:/scenes/b.brick]"), loaded[1].StoredInResourceID);
                Assert.AreEqual("note e2", loaded[1].Comments);
                Assert.AreEqual("broken", loaded[1].Errors);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Test]
        public void RemoveErrors_And_RemoveItems_DropOnlyTheNamedItems()
        {
            var manager = EntityListManager.Instance;
            var kept = Item("ok", "");
            var removed = Item("gone", "");
            manager.SetList(2, new[] { kept, Item("bad", "missing type"), removed });

            // RemoveErrors drops the item with error text from slot 2. RemoveItems takes no slot
            // and removes the listed item, leaving only the kept one.
            manager.RemoveErrors(2);
            manager.RemoveItems(new[] { removed });

            CollectionAssert.AreEqual(new[] { kept }, manager.GetList(2).ToList());
        }
    }
}
