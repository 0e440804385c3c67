/*
 * Checks how Asset derives its type, path parts and name from a ResourceID, and that
 * AssetCollection yields null for an asset it cannot load. The cases cover plain resources,
 * entries inside a container, entities named by a property, and the order of rules in TypeFromID.
 */
using System.Collections.Generic;
using NUnit.Framework;
using RENNOTIX.Apps.Editor.View.AssetBrowser;
using RENNOTIX.Apps.Editor.View.AssetBrowser.Business;
using RENNOTIX.Tools.G2Utility;

namespace Tests.AssetBrowser
{
    [TestFixture]
    public class AssetBrowserAssetTests
    {
        [Test]
        public void Resource_SplitsIdIntoLogicalPathAndName()
        {
            // The scheme is dropped. The last segment becomes Name, the rest becomes LogicalPath,
            // and the segment just before Name becomes ParentName.
            var asset = new Asset(new ResourceID("assembly:/sound/rain/drop.png"));

            Assert.AreEqual(Asset.AssetType.Resource, asset.Type);
            Assert.AreEqual("sound/rain", asset.LogicalPath);
            Assert.AreEqual("drop.png", asset.Name);
            Assert.AreEqual("sound/rain/drop.png", asset.FullPath);
            Assert.AreEqual("rain", asset.ParentName);
            Assert.IsFalse(asset.IsContainerEntry);
        }

        [Test]
        public void ContainerEntry_DropsQuestionMarkFromPath()
        {
            // The "?" marks an entry inside a container; it is removed, so the container file
            // pack.lib becomes part of the logical path.
            var asset = new Asset(new ResourceID("assembly:/a/pack.lib?/tex/c.tex"));

            Assert.IsTrue(asset.IsContainerEntry);
            Assert.AreEqual("a/pack.lib/tex", asset.LogicalPath);
            Assert.AreEqual("c.tex", asset.Name);
        }

        [Test]
        public void TypeFromID_FollowsItsOrder()
        {
            // The cases fix the order of the rules. No extension gives Directory, even with a dot
            // in a folder name. The entitytemplate extension gives Entity, and a modules:/ id is
            // an Entity even with a png extension. Anything else is a Resource.
            Assert.AreEqual(Asset.AssetType.Directory, Asset.TypeFromID(new ResourceID("assembly:/a.b/c"), ""));
            // The result is empty here, so the dot in the folder name a.b is not taken as an
            // extension.
            Assert.AreEqual("", Asset.ExtensionFromID(new ResourceID("assembly:/a.b/c")));
            Assert.AreEqual(Asset.AssetType.Entity, Asset.TypeFromID(new ResourceID("assembly:/t/door.entitytemplate"), "entitytemplate"));
            Assert.AreEqual(Asset.AssetType.Entity, Asset.TypeFromID(new ResourceID("modules:/x.png"), "png"));
            Assert.AreEqual(Asset.AssetType.Resource, Asset.TypeFromID(new ResourceID("assembly:/a/b.png"), "png"));
        }

        [Test]
        public void Entity_TakesNameAndPathFromLogicalEntityType()
        {
            // For an entity the LogicalEntityType property, not the id path, sets the name. Its
            // dots become slashes, its last part plus the id's extension becomes Name, and the
            // whole value is kept as DetailString.
            var properties = new Dictionary<string, string> { { "LogicalEntityType", "Foundations.String.Concat" } };
            var asset = new Asset(new ResourceID("modules:/concat.entitytype"), properties);

            Assert.AreEqual(Asset.AssetType.Entity, asset.Type);
            Assert.AreEqual("Foundations/String", asset.LogicalPath);
            Assert.AreEqual("Concat.entitytype", asset.Name);
            Assert.AreEqual("Foundations/String/Concat.entitytype", asset.FullPath);
            Assert.AreEqual("Foundations.String.Concat", asset.DetailString);
        }

        [Test]
        public void GetAssetAsync_GivesNullForAnAssetThatCannotBeLoaded()
        {
            using (var scheduler = new AssetTaskScheduler(1))
            {
                var collection = new AssetCollection(new AssetFactory(), scheduler, 100, 10);
                // Result blocks until the task started on the one-thread scheduler completes.
                Assert.IsNull(collection.GetAssetAsync(new ResourceID("assembly:/a/b.png")).Result);
            }
        }
    }
}
