using System;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using RENNOTIX.Apps.Editor.View.AssetBrowser.Controls;

namespace RENNOTIX.Apps.Editor.View.AssetBrowser
{
    /// <summary>
    /// Type-ahead search: printable keys typed less than 450 ms apart build a name prefix, and the
    /// next match is sought among visible nodes after the current selection, wrapping round.
    /// </summary>
    public class AssetBrowserIncrementalSearch
    {
        const int SEARCH_TIMEOUT = 450;
        const StringComparison STRING_COMPARER = StringComparison.InvariantCultureIgnoreCase;
        readonly AssetBrowserView browserView;
        string searchString = "";
        DateTime lastKeyPressed = DateTime.Now;

        public AssetBrowserIncrementalSearch(AssetBrowserView browserView)
        {
            this.browserView = browserView;
        }

        public bool Search(char value)
        {
            // Control characters are not consumed; false lets the caller handle them.
            if (!char.IsControl(value))
            {
                char firstChar = char.ToLowerInvariant(value);
                var currTime = DateTime.Now;

                // if the time between 2 keys pressed is bigger than given timeout
                // treat the key as new incremental search
                if ((currTime - lastKeyPressed).TotalMilliseconds < SEARCH_TIMEOUT)
                {
                    // Repeating the one letter just typed searches that letter again instead of
                    // building a doubled prefix, so pressing "c" repeatedly steps through items
                    // starting with "c".
                    if (searchString == firstChar.ToString(CultureInfo.InvariantCulture))
                        FirstCharSearch(firstChar);
                    else
                        ContinuousSearch(firstChar);
                }
                else
                {
                    FirstCharSearch(firstChar);
                }

                lastKeyPressed = currTime;
                return true;
            }
            return false;
        }

        void FirstCharSearch(char value)
        {
            // A space never starts a search; the previous search string is kept.
            if (value ==  ' ')
                return;

            searchString = value.ToString(CultureInfo.InvariantCulture);
            Search();
        }

        void ContinuousSearch(char value)
        {
            if (value == ' ' && string.IsNullOrEmpty(searchString))
                return;

            searchString += value;
            Search();
        }

        void Search()
        {
            var visibleResources = browserView.VisibleNodes;
            var firstSelected = browserView.SelectedViewModels.FirstOrDefault();

            // The current selection stays in the list even when it does not match, so its position
            // can be found below.
            var searchCandidates =
                visibleResources.Where(x => x.DisplayName.StartsWith(searchString, STRING_COMPARER) || x == firstSelected).ToList();

            // For new searches we want to keep the previously selected item as the desired target.
            // So when we search 'aa' -> 'abba' -> 'bbb' -> 'cab' -> 'cac' we want to select 'cab' as first result and 
            // pressing 'c' again should also select 'cab' again.
            // To achieve this we put all items over the current selection to the end of our search list
            if (firstSelected != null)
            {
                var skipCandidates = searchCandidates.TakeWhile(x => x != firstSelected).ToList();
                // Example: candidates [a1, sel, a2, a3] give skip [a1] and result [a2, a3, a1]. A
                // selection not among the visible nodes leaves the order unchanged.
                // When the prefix is being extended and the selection still matches it, the selection stays first.
                bool keepSelected = searchString.Length > 1 && firstSelected.DisplayName.StartsWith(searchString, STRING_COMPARER);
                searchCandidates = searchCandidates.Skip(skipCandidates.Count + (keepSelected ? 0 : 1)).Concat(skipCandidates).ToList();
            }

            var matchingItem = searchCandidates.FirstOrDefault();
            if (matchingItem != null)
            {
                browserView.TreeView.SetViewModelSelectionState(matchingItem,true);
                var tvi = browserView.GetTreeViewItem(matchingItem);
                if (tvi != null)
                {
                    browserView.TreeView.ForceItemVisiblity(tvi);
                }
            }
        }
    }
}
