/*
 * Checks the text, sorting and control round trips of the grid's cell viewers and editors. It
 * covers an enum viewer with custom names, a bool viewer with three texts, an enum dropdown editor
 * and a ResourceID text editor.
 */
using System;
using System.Windows.Forms;
using NUnit.Framework;
using RENNOTIX.Apps.Editor.XceedGrid;
using RENNOTIX.Tools.G2Utility;
using Xceed.Grid;

namespace Tests.XceedGridControls
{
    [TestFixture]
    public class CellViewersAndEditorsTests
    {
        public enum Weather { Sunny, Rain, Fog }

        /// <summary>
        /// Fills the base class's names map with mixed casing. The expected sort foggy, Rainy,
        /// sunny shows that the comparer orders by these names ignoring case: ordinal order would
        /// put Rainy first, and enum order would put Sunny first.
        /// </summary>
        private sealed class WeatherViewer : EnumCellViewerManager<Weather>
        {
            public WeatherViewer()
            {
                names[Weather.Sunny] = "sunny";
                names[Weather.Rain] = "Rainy";
                names[Weather.Fog] = "foggy";
            }
        }

        [Test]
        public void EnumViewer_ShowsNamesSortsByThemAndNamesUnknownValues()
        {
            var viewer = new WeatherViewer();

            Assert.AreEqual("Rainy", viewer.GetText(Weather.Rain, null, null));
            // DBNull shows an em dash, and a value without a name shows "Unknown value" followed
            // by its number.
            Assert.AreEqual("\u2014", viewer.GetText(DBNull.Value, null, null));
            Assert.AreEqual("Unknown value 7", viewer.GetText((Weather)7, null, null));
            var sorted = new object[] { Weather.Sunny, Weather.Rain, Weather.Fog };
            Array.Sort(sorted, viewer.Comparer);
            CollectionAssert.AreEqual(new object[] { Weather.Fog, Weather.Rain, Weather.Sunny }, sorted);
        }

        [Test]
        public void BoolViewer_ShowsTheTextOfTheValueAndNamesAWrongType()
        {
            var viewer = new BoolCellViewerManager("yes", "no", "unset");

            Assert.AreEqual("yes", viewer.GetText(true, null, null));
            Assert.AreEqual("no", viewer.GetText(false, null, null));
            Assert.AreEqual("unset", viewer.GetText(DBNull.Value, null, null));
            // A value that is not a bool gives text starting with "Unexpected type" and the full
            // type name.
            StringAssert.StartsWith("Unexpected type System.Int32", viewer.GetText(3, null, null));
        }

        [Test]
        public void Editors_RoundTripEnumNamesAndResourceIDsThroughTheirControls()
        {
            var cell = new DataCell(new Column("Weather", typeof(Weather))) { Value = Weather.Fog };
            var enumEditor = new EnumDropdownEditor<Weather>();
            Control comboBox = enumEditor.CreateControl();
            // The dropdown shows the enum member name, not a custom viewer text, and reading back
            // parses the chosen name into the enum.
            enumEditor.SetControlValue(comboBox, cell);
            Assert.AreEqual("Fog", comboBox.Text);
            comboBox.Text = "Rain";
            Assert.AreEqual(Weather.Rain, enumEditor.GetControlValue(comboBox, cell, typeof(Weather)));

            var idCell = new DataCell(new Column("ID", typeof(ResourceID))) { Value = new ResourceID("assembly:/a/b.texture") };
            var idEditor = new ResourceIDEditor();
            Control textBox = idEditor.CreateControl();
            // The text box holds the id's string form. GetControlValue builds a ResourceID from
            // the edited text, and the assertion compares it by value.
            idEditor.SetControlValue(textBox, idCell);
            Assert.AreEqual("assembly:/a/b.texture", textBox.Text);
            textBox.Text = "assembly:/c.sound";
            Assert.AreEqual(new ResourceID("assembly:/c.sound"), idEditor.GetControlValue(textBox, idCell, typeof(ResourceID)));
        }
    }
}
