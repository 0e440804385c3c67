/*
 * Round-trips CustomSushiBuildSettings presets through XML files. A current preset with
 * per-package scene lists loads with its name, locales and packages. An older flat scene list
 * loads as a single package, and saveTemp writes it to temp.g2cppr beside the assembly. Reading
 * that file back shows the legacy layout is saved in package form. Both the scratch preset and the
 * temp file are deleted in finally.
 */
using System;
using System.IO;
using CreateSushiBuildUI;
using NUnit.Framework;

namespace Tests.CreateSushiBuildUI
{
    [TestFixture]
    public class CustomSushiBuildSettingsTests
    {
        [Test]
        public void Preset_LoadsPackagesAndLegacySceneListAndSavesThemBack()
        {
            var file = Path.Combine(Path.GetTempPath(), "preset_" + Guid.NewGuid().ToString("N") + ".g2cppr");
            // saveTemp's output location is fixed next to the settings assembly, so the test
            // derives the path the same way in order to read and delete it.
            var temp = Path.Combine(Path.GetDirectoryName(typeof(CustomSushiBuildSettings).Assembly.Location), "temp.g2cppr");
            try
            {
                File.WriteAllText(file, "<preset><displayname>Nightly</displayname><locale>de</locale>" +
                    "<packages><pack><scene>a.entity</scene><scene>b.entity</scene></pack><pack><scene>c.entity</scene></pack></packages></preset>");
                var preset = new CustomSushiBuildSettings(file);
                Assert.AreEqual("Nightly", preset.DisplayName);
                Assert.AreEqual("de", preset.Locale);
                // The preset file has no text locale element, yet TextLocale reads en while Locale
                // is de.
                Assert.AreEqual("en", preset.TextLocale);
                Assert.AreEqual(2, preset.Packages.Count);
                CollectionAssert.AreEqual(new[] { "a.entity", "b.entity" }, preset.Packages[0].getScenes());

                // An older preset lists its scenes flat; they become one package, written back as such.
                File.WriteAllText(file, "<preset><displayname>Old</displayname><scenes><scene>x.entity</scene><scene>y.entity</scene></scenes></preset>");
                var legacy = new CustomSushiBuildSettings(file);
                Assert.AreEqual(1, legacy.Packages.Count);
                legacy.saveTemp();
                var saved = new CustomSushiBuildSettings(temp);
                Assert.AreEqual("Old", saved.DisplayName);
                Assert.AreEqual(1, saved.Packages.Count);
                CollectionAssert.AreEqual(new[] { "x.entity", "y.entity" }, saved.Packages[0].getScenes());
            }
            finally
            {
                File.Delete(file);
                File.Delete(temp);
            }
        }
    }
}
