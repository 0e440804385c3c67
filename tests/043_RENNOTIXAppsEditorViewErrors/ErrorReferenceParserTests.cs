/*
 * Checks the order in which ErrorReferenceParser.GetReferences yields the references found in an
 * error message and its inner messages.
 */
using System;
using System.Linq;
using NUnit.Framework;
using RENNOTIX.Apps.Editor.View.Errors.Browser;
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Tools.G2Utility;

namespace Tests.EditorViewErrors
{
    [TestFixture]
    public class ErrorReferenceParserTests
    {
        [Test]
        public void GetReferences_YieldsPathsThenDerivedIDsThenInnerMessages()
        {
            var inner = new ErrorMessage("Inner uses [assembly:/x.y].pc_z", null, Severity.Warning);
            var outer = new ErrorMessage(DateTime.Now, "Door Scene/Level/Door broke on [assembly:/a/b.c].pc_d and assembly:/log.txt",
                null, Severity.Error, null, new[] { inner });

            var references = ErrorReferenceParser.GetReferences(outer).ToList();

            // Three references are yielded: the entity path from the outer text, the derived id
            // [assembly:/a/b.c].pc_d, and the derived id from the inner message.
            Assert.AreEqual(3, references.Count);
            var path = (ErrorReferenceParser.EntityPath)references[0];
            // The path is held with backslashes, and ToString drops its first segment, giving
            // Level\Door.
            Assert.AreEqual(@"Scene\Level\Door", path.Path);
            Assert.AreEqual(@"Level\Door", path.ToString());
            // The underived assembly:/log.txt is skipped.
            Assert.AreEqual(new ResourceID("[assembly:/a/b.c].pc_d"), references[1]);
            Assert.AreEqual(new ResourceID("[assembly:/x.y].pc_z"), references[2]);
        }
    }
}
