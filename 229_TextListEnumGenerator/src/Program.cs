/*
 * Works as a console tool or a GUI tool. With any command-line argument, it treats the first as an
 * XML text-list path and prints one generated enum code line per entry. With no argument, it
 * detaches from the console and runs the Windows Forms generator instead.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Base;

namespace TextListEnumGenerator
{
    static class Program
    {
        [STAThread]
        static void Main(String[] args)
        {
            new G2Application(args, "Code-Tools", false);

            // check for "dump all" parameter
            if (args.Length > 0)
            {
                // Only the first argument is read; any further arguments are ignored.
                PrintAllEnumCodeLines(args[0]);
                return;
            }

            // Reached only when there are no arguments, so console mode keeps its output.
            Win32.FreeConsole();
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new TextListEnumGeneratorForm());
        }

        static void PrintAllEnumCodeLines(String sFilename)
        {
            // A missing file is reported on the console, and the program ends normally.
            if (!File.Exists(sFilename))
            {
                Console.WriteLine(string.Format("File not found: {0}", sFilename));
                return;
            }

            // open file
            using (FileStream fs = new FileStream(sFilename, FileMode.Open, FileAccess.Read))
            {
                // read xml file
                XmlDocument doc = new XmlDocument();
                // Clearing the resolver stops Load from fetching external DTDs or entities.
                doc.XmlResolver = null;
                doc.Load(fs);

                // get Entry Elements
                XmlNodeList nodes = doc.SelectNodes(@"TextList/Entry");

                // iterate Entry Elements
                foreach (XmlNode node in nodes)
                {
                    // get attributes
                    String name = node.Attributes.GetNamedItem("name").InnerText;

                    // generate code line
                    String line = TextListEnumGeneratorForm.GenerateEnumerationCodeLine(name, "", true);
                    // Lines come out tab-indented, in the document order of the root TextList's
                    // direct Entry children.
                    Console.WriteLine(string.Format("\t{0}", line));
                }
            }
        }
    }
}
