using System;
using System.Collections.Generic;
using System.Globalization;

namespace memorytracker
{
    /// <summary>
    /// Reads the module descriptions of the monitored process. A description is
    /// "&lt;base address hex&gt; &lt;size hex&gt; &lt;path&gt;"; symbols of the module, when given, follow as
    /// further lines "&lt;offset hex&gt; &lt;size hex&gt; &lt;name&gt;". UserSymbolPath names a symbol file to
    /// use instead, in the same line form.
    /// </summary>
    public sealed class Parser
    {
        private readonly IMemoryTrackerContext context;

        public Parser(IMemoryTrackerContext context)
        {
            this.context = context;
            UserSymbolPath = string.Empty;
        }

        public string UserSymbolPath { get; set; }

        public Module ParseModule(string moduleInfo)
        {
            string[] lines = moduleInfo.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            string[] header = lines[0].Trim().Split(new[] { ' ' }, 3);
            if (header.Length < 3)
            {
                context.SetStatusMessage(string.Format("Ignored module description '{0}'.", lines[0]));
                return null;
            }

            var symbols = new List<Symbol>();
            IEnumerable<string> symbolLines = lines;
            if (UserSymbolPath != string.Empty && System.IO.File.Exists(UserSymbolPath))
                symbolLines = System.IO.File.ReadAllLines(UserSymbolPath);

            bool first = ReferenceEquals(symbolLines, lines);
            foreach (string line in symbolLines)
            {
                if (first)
                {
                    first = false;
                    continue;
                }
                string[] parts = line.Trim().Split(new[] { ' ' }, 3);
                if (parts.Length == 3)
                    symbols.Add(new Symbol(ParseHex(parts[0]), ParseHex(parts[1]), parts[2]));
            }

            return new Module(ParseHex(header[0]), ParseHex(header[1]), header[2], UserSymbolPath, symbols);
        }

        private static ulong ParseHex(string text)
        {
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                text = text.Substring(2);
            return ulong.Parse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        }
    }
}
