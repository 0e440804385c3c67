/*
 * Shows the unique keywords known to the keyword service in a sorted list that fills the dock
 * window. The service is taken from the global service manager at construction. The list is
 * rebuilt in full on every keyword added or removed event. Disposing unhooks both events, so the
 * service no longer calls into a disposed window.
 */
using System.Linq;
using System.Windows.Forms;

using RENNOTIX.Editor.KeywordServices;
using RENNOTIX.ToolsBase.Docking;
using RENNOTIX.ToolsBase.Model.PluginServices;

namespace RENNOTIX.Editor.Addons.KeywordView
{
    /// <summary>
    /// Dock window listing the keywords the keyword service currently knows, kept up to date
    /// from its added and removed events.
    /// </summary>
    public class KeywordViewView : DockWindow
    {
        private readonly ListBox keywordList = new ListBox();
        private readonly IKeywordService keywordService;

        public KeywordViewView()
        {
            Text = "Keyword View";
            keywordList.Dock = DockStyle.Fill;
            // Sorted keeps the list alphabetical whatever order GetUniqueKeywords returns.
            keywordList.Sorted = true;
            Controls.Add(keywordList);

            keywordService = ServiceManager.Instance.GetServiceInstance<IKeywordService>();
            keywordService.EntityKeywordAdded += KeywordsChanged;
            keywordService.EntityKeywordRemoved += KeywordsChanged;
            RefreshKeywords();
        }

        /// <summary>
        /// The changed keyword is not used; the whole list is read again from the service.
        /// </summary>
        private void KeywordsChanged(EntityKeyword item)
        {
            RefreshKeywords();
        }

        private void RefreshKeywords()
        {
            // BeginUpdate and EndUpdate hold off repainting while the items are cleared and added
            // again.
            keywordList.BeginUpdate();
            keywordList.Items.Clear();
            keywordList.Items.AddRange(keywordService.GetUniqueKeywords().Cast<object>().ToArray());
            keywordList.EndUpdate();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                keywordService.EntityKeywordAdded -= KeywordsChanged;
                keywordService.EntityKeywordRemoved -= KeywordsChanged;
            }
            base.Dispose(disposing);
        }
    }
}
