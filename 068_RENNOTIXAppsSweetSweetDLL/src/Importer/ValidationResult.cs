/*
 * Freezes warning and error messages into arrays. It reports through HasIssues whether there are
 * any, and formats them as readable text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Importer
{
    public class ValidationResult
    {
        public string[] Warnings { get; private set; }

        public string[] Errors { get; private set; }

        public bool HasIssues
        {
            get { return this.Warnings.Any() || this.Errors.Any(); }
        }

        public ValidationResult(IEnumerable<string> warnings, IEnumerable<string> errors)
        {
            // ToArray takes a copy, so messages added to the source lists later are not seen here.
            this.Warnings = warnings.ToArray();
            this.Errors = errors.ToArray();
        }

        /// <summary>
        /// Two warnings and one error give "2 warning(s):", each warning on its own line, then "1
        /// error(s):" and the error. With no messages it returns an empty string.
        /// </summary>
        public override string ToString()
        {
            var warnings = string.Join(Environment.NewLine, this.Warnings);
            var errors = string.Join(Environment.NewLine, this.Errors);

            var ret = string.Empty;

            if (this.Warnings.Any())
            {
                ret += string.Format("{0} warning(s):{1}{2}", this.Warnings.Length, Environment.NewLine, warnings);
            }

            if (this.Errors.Any())
            {
                // A line break is added only when a warnings section came before, so the text
                // never starts with a blank line.
                if (ret != string.Empty)
                {
                    ret += Environment.NewLine;
                }

                ret += string.Format("{0} error(s):{1}{2}", this.Errors.Length, Environment.NewLine, errors);
            }

            return ret;
        }
    }
}
