/*
 * Converts a serialized entity type file into an indented XML file. It takes one or two arguments,
 * deserializes the input, deletes any existing output file, serializes to memory under a "root"
 * element, and then writes those bytes out. Bad arguments, a missing input file and each caught
 * IOException print a message and return early.
 */
using System;
using System.Linq;
using System.IO;
using System.Xml;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Tools.Exchange;

namespace EntityTypeToText
{
    class Program
    {
        static void Main(string[] args)
        {
            var app = new RENNOTIX.Tools.G2Utility.G2Application(args, "Code-Tools", false);

            if (args.Length == 0 || args.Length > 2)
            {
                Console.WriteLine("Invalid arguments");

                Console.WriteLine("Usage:");
                Console.WriteLine("EntityTypeToText inputfile [outputfile]");
                return;
            }

            string inputFile = args[0];

            string outputFile;
            if (args.Length == 1)
            {
                // With only one argument, the output path is the input path with its extension
                // replaced, so "types.bin" becomes "types.xml".
                outputFile = Path.ChangeExtension(inputFile, "xml");
            }
            else
            {
                outputFile = args[1];
            }

            if (!File.Exists(inputFile))
            {
                Console.WriteLine("{0} does not exist", inputFile);
                return;
            }

            EntityType entityType;
            try
            {
                using (Stream inputStream = File.OpenRead(inputFile))
                {
                    entityType = EntityType.Deserialize(inputStream);
                }
            }
            catch (IOException ex)
            {
                Console.WriteLine("Unable to read from file: {0}", inputFile);
                Console.WriteLine("Error: {0}", ex.Message);
                return;
            }


            // The old file is deleted first because File.OpenWrite does not truncate. Writing a
            // shorter document over a longer file would otherwise leave old trailing bytes.
            if (File.Exists(outputFile))
            {
                try
                {
                    File.Delete(outputFile);
                }
                catch (IOException ex)
                {
                    Console.WriteLine("Unable to delete output file: {0}", outputFile);
                    Console.WriteLine("Error: {0}", ex.Message);
                    return;
                }
            }


            // Serializing into memory before opening the output means a serialization exception
            // leaves no partly written file.
            MemoryStream writeStream = new MemoryStream();
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                settings.OmitXmlDeclaration = true;
                // NewLineOnAttributes puts each attribute on its own line, which takes effect only
                // because Indent is true.
                settings.NewLineOnAttributes = true;

                using (XmlWriter writer = XmlWriter.Create(writeStream, settings))
                {
                    G2XmlSerializer.DefaultInstance.SerializeWithName(typeof(EntityType), entityType, "root", writer);
                    // Flushing pushes buffered XML into writeStream so that its Length covers the
                    // whole document.
                    writer.Flush();

                }
            }

            try
            {
                using (Stream outputStream = File.OpenWrite(outputFile))
                {
                    // GetBuffer returns the internal buffer, which can be longer than the data, so
                    // only Length bytes are written.
                    byte[] array = writeStream.GetBuffer();
                    outputStream.Write(array, 0, (int)writeStream.Length);
                }
            }
            catch (IOException ex)
            {
                Console.WriteLine("Unable to write to file: {0}", outputFile);
                Console.WriteLine("Error: {0}", ex.Message);
                return;

            }

        }
    }
}
