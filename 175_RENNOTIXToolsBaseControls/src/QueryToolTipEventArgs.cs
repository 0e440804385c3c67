/*
 * Carries a read-only sequence of value indices given at construction, plus a settable Label
 * string that handlers can fill in.
 */
using System;
using System.Collections.Generic;

namespace RENNOTIX.ToolsBase.Controls
{
    public sealed class QueryToolTipEventArgs : EventArgs
    {
        private readonly IEnumerable<int> valueIndices;

        public QueryToolTipEventArgs(IEnumerable<int> valueIndices)
        {
            this.valueIndices = valueIndices;
        }

        public IEnumerable<int> ValueIndices
        {
            get { return this.valueIndices; }
        }

        public string Label { get; set; }
    }
}
