/*
 * Collects the variable sets that a ResultHandler receives through OutputStat. Each Hashtable is
 * turned into a string-keyed dictionary and appended to a list, which Results exposes in arrival
 * order.
 */
namespace RENNOTIX.Base.SourceControl
{
    #region Using statements...
    using System.Collections;
    using System.Collections.Generic;
    using RENNOTIX.Tools.G2Utility;
    #endregion

    internal sealed class StatGrabber : ResultHandler
    {
        #region Public interface...
        /// <summary>
        /// Construct a new Stat grabber.
        /// </summary>
        public StatGrabber(string command, IErrorContext errorContext)
            : base(command, errorContext)
        {
        }

        public IEnumerable<Dictionary<string, string>> Results
        {
            get { return this.results; }
        }

        /// <summary>
        /// Add captured output to the results.
        /// </summary>
        public override void OutputStat(Hashtable varList)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (DictionaryEntry var in varList)
            {
                // Each key and value is cast to string, so a non-string entry throws
                // InvalidCastException. Hashtable keys are unique, so Add never meets a duplicate
                // key.
                result.Add((string)var.Key, (string)var.Value);
            }

            this.results.Add(result);
        }
        #endregion

        #region Private interface...
        private readonly List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
        #endregion
    }
}
