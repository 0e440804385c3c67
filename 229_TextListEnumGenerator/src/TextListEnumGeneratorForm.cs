/*
 * Builds enumeration code lines from text-list entry names, either typed in or read from an XML
 * text list. Opening a file fills the names box with each entry's name and then runs the same
 * generation as the Generate button. Generation trims each line, drops blank ones, and writes one
 * tab-indented line per name into the read-only code box.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using RENNOTIX.Tools.Base;

namespace TextListEnumGenerator
{
    /// <summary>
    /// Turns text-list entry names into enumeration code lines. Each value is the CRC32 of the
    /// ASCII name, the key the text list packer stores each entry under, so the enumeration
    /// matches the packed list.
    /// </summary>
    public class TextListEnumGeneratorForm : Form
    {
        private readonly TextBox namesBox;
        private readonly TextBox prefixBox;
        private readonly CheckBox hexadecimalBox;
        private readonly TextBox codeBox;

        public TextListEnumGeneratorForm()
        {
            Text = "Text List Enum Generator";
            ClientSize = new Size(640, 480);

            var openButton = new Button { Text = "Open Text List...", Location = new Point(8, 8), Width = 130 };
            openButton.Click += OnOpenClicked;
            var prefixLabel = new Label { Text = "Prefix:", Location = new Point(150, 12), AutoSize = true };
            prefixBox = new TextBox { Location = new Point(200, 9), Width = 120 };
            // Starts checked, so the default output is hexadecimal.
            hexadecimalBox = new CheckBox { Text = "Hexadecimal", Location = new Point(335, 10), Checked = true, AutoSize = true };
            var generateButton = new Button { Text = "Generate", Location = new Point(460, 8), Width = 100 };
            generateButton.Click += (sender, e) => Generate();

            namesBox = new TextBox
            {
                Multiline = true, ScrollBars = ScrollBars.Both, WordWrap = false,
                Location = new Point(8, 40), Size = new Size(300, 432),
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left
            };
            codeBox = new TextBox
            {
                Multiline = true, ScrollBars = ScrollBars.Both, WordWrap = false, ReadOnly = true,
                Location = new Point(316, 40), Size = new Size(316, 432),
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
            };

            Controls.AddRange(new Control[] { openButton, prefixLabel, prefixBox, hexadecimalBox, generateButton, namesBox, codeBox });
        }

        /// <summary>
        /// One enumeration line, e.g. "PrefixName = 0x1A2B3C4D," (decimal value when not
        /// hexadecimal).
        /// </summary>
        public static string GenerateEnumerationCodeLine(string name, string prefix, bool hexadecimal)
        {
            // Encoding.ASCII turns any non-ASCII character into '?', so names that differ only in
            // such characters hash to the same value.
            uint value = CRC32.Compute(Encoding.ASCII.GetBytes(name));
            // X8 pads to eight uppercase hex digits, so a value of 0x1F prints as 0x0000001F. The
            // decimal form prints the unsigned value.
            return string.Format(hexadecimal ? "{0}{1} = 0x{2:X8}," : "{0}{1} = {2},", prefix, name, value);
        }

        private void Generate()
        {
            // " Foo " and "Foo" therefore produce the same line. Lines that are empty or hold only
            // whitespace are skipped.
            var names = namesBox.Lines.Select(line => line.Trim()).Where(line => line.Length > 0);
            // The prefix and the hexadecimal setting are read only here, so changing either one
            // takes effect on the next generation.
            codeBox.Lines = names.Select(name => "\t" + GenerateEnumerationCodeLine(name, prefixBox.Text, hexadecimalBox.Checked)).ToArray();
        }

        private void OnOpenClicked(object sender, EventArgs e)
        {
            using (var dialog = new OpenFileDialog { Filter = "Text lists (*.xml)|*.xml|All files (*.*)|*.*" })
            {
                // On cancel, both boxes keep their current contents.
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                var doc = new XmlDocument();
                // With no resolver, Load does not fetch external DTDs or entities that the file
                // references.
                doc.XmlResolver = null;
                doc.Load(dialog.FileName);
                // Only Entry elements directly under the TextList root are taken, in document
                // order. They replace any names already in the box.
                namesBox.Lines = doc.SelectNodes(@"TextList/Entry").Cast<XmlNode>()
                    .Select(node => node.Attributes.GetNamedItem("name").InnerText).ToArray();
                // Regenerating at once keeps the code box in step with the names just loaded.
                Generate();
            }
        }
    }
}
