/*
 * Searches the asset factory's loaded assets on a background worker and streams the matches to a
 * responder in time-based batches. The constructor compiles the search term into one anchored
 * regular expression and wires up the worker events. Start runs the scan, which drops assets the
 * filters hide and assets whose full path fails the expression. Batches reach the responder
 * through progress reports, and the last partial batch through the completion event, which also
 * calls FinishSearch. Stop detaches the responder before cancelling, so nothing is forwarded after
 * that.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using RENNOTIX.Apps.Editor.View.AssetBrowser.Business;
using RENNOTIX.Apps.Editor.View.AssetBrowser.Filter;
using RENNOTIX.Tools.Trace;

namespace RENNOTIX.Apps.Editor.View.AssetBrowser
{
    internal class BackgroundSearchOperation
    {
        public BackgroundSearchOperation(string searchTerm, FilterCollection filters, AssetFactory factory,
            IBackgroundSearchResponder responder)
        {
            this.searchTerm = searchTerm;
            this.filters = filters;
            this.responder = responder;
            this.factory = factory;
            // Built before the worker exists, so a malformed term makes the constructor throw.
            BuildSearchExpression();

            worker = new BackgroundWorker
            {
                WorkerReportsProgress = true,
                WorkerSupportsCancellation = true
            };
            worker.DoWork += ExecuteWorkerSearch;
            worker.ProgressChanged += OnWorkerSearchProgressChanged;
            worker.RunWorkerCompleted += OnWorkerSearchFinished;
        }

        public void Start(int batchTimeMilliseconds)
        {
            batchTime = TimeSpan.FromMilliseconds(batchTimeMilliseconds);

            //Start async background search
            worker.RunWorkerAsync();
        }

        public void Stop()
        {
            // Clearing the responder first means events still in flight forward nothing.
            responder = null;
            worker.CancelAsync();
        }

        private void ExecuteWorkerSearch(object sender, DoWorkEventArgs e)
        {
            //Get all loaded assets and cache results by batch time
            var resultBatch = new List<Asset>(128);
            DateTime batchStart = DateTime.Now;

            // Important to retrieve search results as enumerable here:
            // This way GetLoadedAssets() has to guarantee a thread-safe enumeration of its internal asset cache.
            foreach (var asset in
                factory.GetLoadedAssets()
                    .TakeWhile(result => !worker.CancellationPending)
                    .Where(x => x != null)
                    .Where(x => filters.IsShown(x))
                    .Select(x => new { asset = x, path = x.FullPath })
                    .Where(element => searchExpression.IsMatch(element.path))
                    .Select(element => element.asset))
            {
                // TakeWhile ends the enumeration once cancellation is requested.
                resultBatch.Add(asset);

                //Check if it's time to forward the batch to responder
                DateTime now = DateTime.Now;
                // Elapsed time is only checked when a match arrives. With 200 ms, matches at 50 ms
                // and 250 ms go out together at 250 ms.
                if (now - batchStart > batchTime)
                {
                    worker.ReportProgress(0, resultBatch);
                    // A new list is needed because the progress handler may read the reported list
                    // after ReportProgress returns.
                    resultBatch = new List<Asset>(128);
                    batchStart = DateTime.Now;
                }
            }

            // This final batch may be empty; the completion handler forwards it.
            e.Result = resultBatch;
        }

        private void OnWorkerSearchProgressChanged(object sender, ProgressChangedEventArgs args)
        {
            // Batches reported after a cancellation request are dropped.
            if (!worker.CancellationPending)
            {
                var resultBatch = args.UserState as List<Asset>;
                if (resultBatch != null)
                {
                    ForwardResultBatch(resultBatch);
                }
            }
        }

        private void OnWorkerSearchFinished(object sender, RunWorkerCompletedEventArgs args)
        {
            if (args.Cancelled)
            {
                return;
            }

            // Result can't be read when Error is set, because reading it rethrows. FinishSearch is
            // still called either way.
            if (args.Error == null) //No exception was thrown during execution
            {
                //Forward remaining results from last batch cycle
                var resultBatch = args.Result as List<Asset>;
                if (resultBatch != null)
                {
                    ForwardResultBatch(resultBatch);
                }
            }
            if (responder != null)
            {
                responder.FinishSearch(false);
            }
        }

        private void ForwardResultBatch(IEnumerable<Asset> resultBatch)
        {
            if (responder != null)
            {
                responder.UpdateSearch(resultBatch);
            }
        }

        private static readonly Regex matchMultipleSpaces = new Regex("[ ]{2,}", RegexOptions.Compiled);

        /// <summary>
        /// Each term becomes a zero-width lookahead tested from the start of the path, so terms can
        /// match anywhere and in any order. The trailing .* then consumes the whole path.
        /// </summary>
        private void BuildSearchExpression()
        {
            string[] terms =
                matchMultipleSpaces.Replace(searchTerm, " ").ToLowerInvariant()
                    .Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string expression = "";

            for (int i = 0; i < terms.Count(); ++i)
            {
                string term = terms[i];

                // Describes the characters before / after term regexp
                string before, after;

                // Handle term prefix        
                switch (term[0])
                {
                    // Requires the term to be followed by a path separator,
                    // or to end the path if it's the last term.
                    case '.':
                        // A lone "." is skipped. Otherwise the term, keeping its dot, must be
                        // followed later by a '/', or end the path if it is the last term.
                        if (term.Length > 1)
                        {
                            before = "(?=.*";
                            if (i != terms.Length - 1)
                            {
                                after = "(\\/.*))";
                            }
                            else
                            {
                                after = "$)";
                            }
                        }
                        else
                        {
                            continue;
                        }
                        break;

                    // Encapsulates the term in negative lookahead parenthesis,
                    // blocking all entries that include the following term.
                    case '-':
                        // The '-' is stripped, and the rest must not occur anywhere in the path. A
                        // lone '-' is skipped.
                        if (term.Length > 1)
                        {
                            term = term.Substring(1);
                            before = "(?!.*";
                            after = ")";
                        }
                        else
                        {
                            continue;
                        }
                        break;

                    // Encapsulates the term in lookahead parenthesis,
                    // enforcing all entries that include the following term.
                    default:
                        before = "(?=.*";
                        after = ")";
                        break;
                }

                // Only '.' is escaped and '*' becomes a wildcard; other characters keep their
                // regex meaning.
                term = term.Replace(".", "\\.").Replace("*", ".*");

                expression += before + term + after;
            }

            // For "tex -old .png" the pattern is ^(?=.*tex)(?!.*old)(?=.*\.png$).*$. An empty term
            // gives ^.*$, which matches every path.
            expression += ".*";

            try
            {
                searchExpression = new Regex(
                    String.Format("^{0}$", expression),
                    RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            }
            catch (ArgumentException)
            {
                // The error is logged and then rethrown to the constructor's caller.
                TraceSink.PostError("AssetBrowser",
                    @"Malformed search expression ""^{0}$"" cannot be parsed as regular expression.", expression);
                searchExpression = null;
                throw;
            }
        }

        public string SearchTerm
        {
            get { return searchTerm; }
        }

        private readonly string searchTerm;
        private readonly FilterCollection filters;
        private IBackgroundSearchResponder responder;
        private readonly BackgroundWorker worker;
        private Regex searchExpression;
        private TimeSpan batchTime;

        private readonly AssetFactory factory;
    }
}
