using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.G2Utility
{
	/// <summary>
	/// TextWriter that indent each line of the inner writer data with the specified indent.
	/// </summary>
    public sealed class IndentedWriter : StringWriter
    {
        public IndentedWriter(TextWriter innerWriter) : this(innerWriter, "\t") { }

        /// <summary>
        /// TextWriter that indent each line of the inner writer data with the specified indent.
        /// </summary>
        public IndentedWriter(TextWriter innerWriter, string indentString)
        {
            this.innerWriter = innerWriter;
            this.indentString = indentString;
        }

        protected override void Dispose(bool disposing)
        {
            // We do the all the real work in the dispose since we can't get at
            // our string until now.
            if (disposing)
            {
                if (innerWriter != null)
                {

                    // Lines are split on the inner writer's NewLine, so text written with a
                    // different line ending stays on one line and gets a single indent.
                    string[] lines = ToString().Split(new string[] { innerWriter.NewLine }, StringSplitOptions.None);
                    // We don't deal with the lineEndingAsEmpty case because it seems
                    // reasonable to just leave it up to the creator of this class.
                    G2Debug.Assert(lines.Length > 0, "G2Debug.Assert(lines.Length > 0);");

                    // Every piece except the last was followed by a newline in the buffer, so each
                    // one is written back with indent and newline.
                    for (int i = 0; i < lines.Length - 1; i++)
                    {
                        innerWriter.Write(indentString);
                        innerWriter.WriteLine(lines[i]);
                    }

                    // Last line doesn't get a line end
                    string last = lines[lines.Length - 1];
                    // A buffer that ended with a newline leaves an empty last piece, which is
                    // dropped so no indented blank line is added.
                    if (last != string.Empty)
                    {
                        innerWriter.Write(indentString);
                        innerWriter.WriteLine(last);
                    }

                    // Clearing the inner writer makes a second Dispose write nothing, so the text
                    // is copied out only once.
                    innerWriter = null;
                }
            }
        }

        [SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "innerWriter")]
        private TextWriter innerWriter;
        private readonly string indentString;
    }
}
