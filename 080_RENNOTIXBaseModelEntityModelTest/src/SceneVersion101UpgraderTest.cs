/*
 * Tests the non-public static helpers of SceneVersion101Upgrader that rewrite entity IDs and
 * entity reference lists, reaching them through reflection. The private wrappers find the upgrader
 * type in the assembly that defines SceneVersionManager. They invoke the named static method with
 * one string argument, assert the result is non-null and cast it to string. The test methods feed
 * in sample strings and compare the results with the expected upgraded forms.
 */
using System;
using System.Reflection;
using RENNOTIX.Tools.EntityModel;
using NUnit.Framework;

namespace RENNOTIX.Base.Model.EntityModel.Tests
{
    [TestFixture]
    class SceneVersion101UpgraderTest
    {
        [Test]
        [Category("SceneVersion101UpgraderTest")]
        public void UpgradeEntityIDTest()
        {
            // A hyphenated 32-hex-digit ID becomes the same digits without hyphens, keeping letter
            // case. Any label before the ID is dropped, whether it ends in " : " or a plain space,
            // and whatever characters it contains, including '/'.
            Assert.AreEqual("bce66e1f36674b9ebe1acd7ff7677188", UpgradeEntityId("bce66e1f-3667-4b9e-be1a-cd7ff7677188"));
            Assert.AreEqual("bce66e1f36674b9ebe1acd7ff7677188".ToUpper(), UpgradeEntityId("bce66e1f-3667-4b9e-be1a-cd7ff7677188".ToUpper()));
            Assert.AreEqual("bce66e1f36674b9ebe1acd7ff7677188", UpgradeEntityId("Spatial01 : bce66e1f-3667-4b9e-be1a-cd7ff7677188"));
            Assert.AreEqual("bce66e1f36674b9ebe1acd7ff7677188", UpgradeEntityId("SoundController (dB) : bce66e1f-3667-4b9e-be1a-cd7ff7677188"));
            Assert.AreEqual("bce66e1f36674b9ebe1acd7ff7677188", UpgradeEntityId("[GameEssentials.brick] : bce66e1f-3667-4b9e-be1a-cd7ff7677188"));
            Assert.AreEqual("bce66e1f36674b9ebe1acd7ff7677188", UpgradeEntityId("Value<string> : bce66e1f-3667-4b9e-be1a-cd7ff7677188"));
            Assert.AreEqual("bce66e1f36674b9ebe1acd7ff7677188", UpgradeEntityId("Spatial01/SubSpatial : bce66e1f-3667-4b9e-be1a-cd7ff7677188"));
            Assert.AreEqual("bce66e1f36674b9ebe1acd7ff7677188", UpgradeEntityId("Spatial 01 bce66e1f-3667-4b9e-be1a-cd7ff7677188"));
            // "Scene" has no ID part and comes back unchanged.
            Assert.AreEqual("Scene", UpgradeEntityId("Scene"));

            // Inputs that are already compact, or that are not a well-formed hyphenated ID (an
            // extra trailing character, a non-hex 'G'), are expected back untouched.
            Assert.AreEqual("bce66e1f36674b9ebe1acd7ff7677188", UpgradeEntityId("bce66e1f36674b9ebe1acd7ff7677188"));
            Assert.AreEqual("bce66e1f-3667-4b9e-be1a-cd7ff7677188c", UpgradeEntityId("bce66e1f-3667-4b9e-be1a-cd7ff7677188c"));
            Assert.AreEqual("bce6Ge1f-3667-4b9e-be1a-cd7ff7677188", UpgradeEntityId("bce6Ge1f-3667-4b9e-be1a-cd7ff7677188"));
        }
        
        [Test]
        [Category("SceneVersion101UpgraderTest")]
        public void UpgradeEntityReferenceTest()
        {
            // For references, only the ID before the '/' is upgraded; the path after it, spaces
            // and parentheses included, is kept as written.
            Assert.AreEqual("bce66e1f36674b9ebe1acd7ff7677188/", UpgradeEntityId("bce66e1f-3667-4b9e-be1a-cd7ff7677188/"));
            Assert.AreEqual("bce66e1f36674b9ebe1acd7ff7677188/SoundController2 (dB)", UpgradeEntityId("Spatial01 : bce66e1f-3667-4b9e-be1a-cd7ff7677188/SoundController2 (dB)"));
            Assert.AreEqual("bce66e1f36674b9ebe1acd7ff7677188/", UpgradeEntityId("SoundController (dB) : bce66e1f-3667-4b9e-be1a-cd7ff7677188/"));
        }

        [Test]
        [Category("SceneVersion101UpgraderTest")]
        public void UpgradeEntityReferenceListTest()
        {
            // Each braced entry separated by ';' is upgraded on its own. The last entry's
            // malformed ID group passes through unchanged.
            Assert.AreEqual(
                "{bce66e1f36674b9ebe1acd7ff7677188/};{bce66e1f36674b9ebe1acd7ff7677188/Spatial02};{bce66e1f36674b9ebe1acd7ff7677188/SoundController2 (dB)};{bce66e1f-3667-4b9e-be11a-cd7ff7677188/}",
                UpgradeEntityRefListString(
                "{bce66e1f-3667-4b9e-be1a-cd7ff7677188/};{Spatial01 : bce66e1f-3667-4b9e-be1a-cd7ff7677188/Spatial02};{SoundController (dB) : bce66e1f-3667-4b9e-be1a-cd7ff7677188/SoundController2 (dB)};{bce66e1f-3667-4b9e-be11a-cd7ff7677188/}"));
            // The same list with every brace removed is expected to produce the identical braced
            // output.
            string entityRefListString = "{bce66e1f-3667-4b9e-be1a-cd7ff7677188/};{Spatial01 : bce66e1f-3667-4b9e-be1a-cd7ff7677188/Spatial02};{SoundController (dB) : bce66e1f-3667-4b9e-be1a-cd7ff7677188/SoundController2 (dB)};{bce66e1f-3667-4b9e-be11a-cd7ff7677188/}".Replace("{", "").Replace("}", "");
            string output = "{bce66e1f36674b9ebe1acd7ff7677188/};{bce66e1f36674b9ebe1acd7ff7677188/Spatial02};{bce66e1f36674b9ebe1acd7ff7677188/SoundController2 (dB)};{bce66e1f-3667-4b9e-be11a-cd7ff7677188/}";
            Assert.AreEqual(output, UpgradeEntityRefListString(entityRefListString));
        }

        private string UpgradeEntityId(string oldEntityId)
        {
            Type type = typeof(SceneVersionManager);
            Assembly ass = type.Assembly;
            Type sv101UpgraderType = ass.GetType("RENNOTIX.Tools.EntityModel.SceneVersion101Upgrader");
            // InvokeMethod, Static and NonPublic bind the private static method by name, and the
            // target is null because no instance is needed.
            object valueObject = sv101UpgraderType.InvokeMember("UpgradeEntityId", BindingFlags.InvokeMethod | BindingFlags.Static | BindingFlags.NonPublic, null, null, new object[] { oldEntityId });
            Assert.That(valueObject != null);
            return (string)valueObject;
        }

        private string UpgradeEntityRefListString(string entityRefListString)
        {
            Type type = typeof(SceneVersionManager);
            Assembly ass = type.Assembly;
            Type sv101UpgraderType = ass.GetType("RENNOTIX.Tools.EntityModel.SceneVersion101Upgrader");
            // This repeats the lookup in UpgradeEntityId for the list method. An exception thrown
            // inside the upgrader surfaces wrapped in a TargetInvocationException.
            object valueObject = sv101UpgraderType.InvokeMember("UpgradeEntityRefListString", BindingFlags.InvokeMethod | BindingFlags.Static | BindingFlags.NonPublic, null, null, new object[] { entityRefListString });
            Assert.That(valueObject != null);
            return (string)valueObject;
        }
    }
}
