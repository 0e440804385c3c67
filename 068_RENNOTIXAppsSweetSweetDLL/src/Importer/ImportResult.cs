/*
 * Holds the outcome of an import: a state, error messages, modification messages and the number of
 * changed dialogs. Null sequences passed to the constructor become empty lists, so Errors and
 * Modifications are never null.
 */
using System.Collections.Generic;
using System.Linq;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Importer
{
    public class ImportResult
    {
        private readonly List<string> errors = new List<string>();
        private readonly List<string> modifications = new List<string>();

        public ImportResult(
            ImportState state,
            IEnumerable<string> errors = null, 
            IEnumerable<string> modifications = null,
            int changedDialogs = 0)
        {
            State = state;

            // Copies the given sequences into private lists, so null stands for no entries.
            this.errors.AddRange(errors ?? Enumerable.Empty<string>());
            this.modifications.AddRange(modifications ?? Enumerable.Empty<string>());

            this.ChangedDialogs = changedDialogs;
        }

        public ImportState State { get; private set; }

        public IEnumerable<string> Errors
        {
            get { return this.errors; }
        }

        public IEnumerable<string> Modifications
        {
            get { return this.modifications; }
        }

        public int ChangedDialogs { get; private set; }
    }
}
