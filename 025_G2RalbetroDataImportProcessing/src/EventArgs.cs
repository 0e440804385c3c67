/*
 * Event argument carrying one payload value of any type.
 */
using System;
using RENNOTIX.Tools.G2Utility;

namespace G2RalbetroDataImportProcessing
{
    internal class EventArgs<TType> : EventArgs
    {
        public EventArgs(TType data) { Data = data; }

        /// <summary>
        /// Private setter keeps Data fixed after construction.
        /// </summary>
        public TType Data { get; private set; }
    };
}
