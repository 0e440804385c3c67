using System;
using System.Collections.Generic;
using System.IO;
using NUnit.Framework;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.ResourceEditorHelpers;

namespace Tests.ResourceEditorHelpers
{
    [TestFixture]
    public class ResourceEditorHelpersTests
    {
        private sealed class Specification : IAssemblyResourceSpecification
        {
            public readonly List<string> calls = new List<string>();

            public string ResourceExtension { get { return "testdoc"; } }
            public ResourceID ResourceRootFolder { get { return new ResourceID("assembly:/docs/"); } }
            public string ResourceName { get { return "Test document"; } }
            public void CreateNewResource() { calls.Add("create"); }
            public void SaveResource(ResourceID id, bool saveAs) { calls.Add("save " + id); }
            public void LoadResource(ResourceID id) { calls.Add("load " + id); }
            public void ClearResourceData() { calls.Add("clear"); }
            public void UpdateWindowTitle(string newTitle, bool isModified) { calls.Add("title " + newTitle + " " + isModified); }
            public void UpdateSourceControlStatus(bool isUnderSourceControl, bool isReadOnly) { calls.Add("status " + isUnderSourceControl + " " + isReadOnly); }
        }

        [Test]
        public void RegisteredEditor_StartsANewResourceAndMarksChangesInTheTitleOnce()
        {
            var specification = new Specification();
            IAssemblyResourceEditor editor = AssemblyResourceEditorManager.Instance.RegisterResourceType(specification);
            Assert.AreSame(editor, AssemblyResourceEditorManager.Instance.GetRegisteredResourceEditor(specification));

            Assert.IsTrue(editor.CreateNew());
            editor.MarkAsModified();
            editor.MarkAsModified();

            CollectionAssert.AreEqual(new[] { "title new False", "create", "status False False", "title new * True" }, specification.calls);
            Assert.IsTrue(editor.IsChanged);
            AssemblyResourceEditorManager.Instance.UnregisterResourceType(specification);
        }

        [Test]
        public void ResourceCache_LoadsOnceAndKeepsNoFailedLoads()
        {
            int loads = 0;
            bool fail = true;
            var cache = new ResourceCache<string>(id => { loads++; if (fail) throw new IOException(); return id + "#" + loads; });
            var a = new ResourceID("assembly:/docs/a.testdoc");

            Assert.IsNull(cache.Get(a));
            fail = false;
            Assert.AreEqual("assembly:/docs/a.testdoc#2", cache.Get(a));
            Assert.AreEqual("assembly:/docs/a.testdoc#2", cache.Get(a));
            cache.Reload(a);
            Assert.AreEqual("assembly:/docs/a.testdoc#3", cache.Get(a));
        }
    }
}
