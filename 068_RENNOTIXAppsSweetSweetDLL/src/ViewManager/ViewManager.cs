/*
 * Tracks the docked script-writer and list views opened for conversation models and keeps their
 * tabs in step with each model. Views are created or reused through the FindOrCreate methods,
 * which hook the view's activation and disposal and the model's change events. The disposal
 * handlers unhook these and drop the view from its list. Activating a view records it as active
 * and raises CurrentViewChanged with its model as sender. Model changes rewrite tab text and
 * editor enabled state for every view of that model, and callers can reload or close views per
 * model or all at once.
 */
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Apps.Sweet.SweetDLL.ConversationListView;
using RENNOTIX.Apps.Sweet.SweetDLL.ConversationScriptWriterView;
using RENNOTIX.Apps.Sweet.SweetDLL.Core;
using RENNOTIX.Apps.Sweet.SweetDLL.Helpers;
using RENNOTIX.Apps.Sweet.WinFormsUI.Docking;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace RENNOTIX.Apps.Sweet.SweetDLL.ViewManager
{
    public class ViewManager
    {
        /// <summary>
        /// Open views; entries leave these lists only in the disposal handlers or in
        /// RemoveAllConversationViews.
        /// </summary>
        List<ConversationScriptWriterDockedView> conversationsScriptViews = new List<ConversationScriptWriterDockedView>();
        List<ConversationListView.ConversationListView> conversationsListViews = new List<ConversationListView.ConversationListView>();

        MainForm mainForm;
        DockPanel dockPanel;

        public event EventHandler CurrentViewChanged;

        /// <summary>
        /// Handlers are kept in fields so the same delegate instances are used to subscribe and to
        /// unsubscribe.
        /// </summary>
        private EventHandler conversationScriptViewDisposedDelegate;
        private EventHandler conversationListViewDisposedDelegate;
        private EventHandler conversationChangedDelegate;
        private EventHandler conversationResetChangedDelegate;

        /// <summary>
        /// Checks current focus rather than the recorded active view; script views are checked
        /// before list views, and null means no tracked view has focus.
        /// </summary>
        public ConversationModel ActiveConversation
        {
            get
            {
                for (int i = 0; i < conversationsScriptViews.Count; ++i)
                {
                    if (conversationsScriptViews[i].View.ContainsFocus)
                    {
                        return conversationsScriptViews[i].View.ConversationModel;
                    }
                }
                for (int i = 0; i < conversationsListViews.Count; ++i)
                {
                    if (conversationsListViews[i].ContainsFocus)
                    {
                        return conversationsListViews[i].ConversationModel;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Set by FocusChanged and cleared when that view is disposed, so unlike ActiveConversation
        /// it does not depend on current focus.
        /// </summary>
        private ConversationScriptWriterDockedView activeScriptWriterView;
        public ConversationScriptWriterDockedView ActiveScriptWriterView
        {
            get { return activeScriptWriterView; }
        }

        private ConversationListView.ConversationListView activeListView;
        public ConversationListView.ConversationListView ActiveListView
        {
            get { return activeListView; }
        }

        private RichTextBox currentRichTextBox;
        public RichTextBox CurrentRichTextBox
        {
            get { return currentRichTextBox; }
            set { currentRichTextBox = value; }
        }

        private DialogItemScriptWriterView currentDialogItemModelView;
        public DialogItemScriptWriterView CurrentDialogItemModelView
        {
            get { return currentDialogItemModelView; }
            set { currentDialogItemModelView = value; }
        }

        public ViewManager(MainForm theMainForm, DockPanel masterDockPanel)
        {
            mainForm = theMainForm;
            dockPanel = masterDockPanel;

            conversationScriptViewDisposedDelegate += new EventHandler(ConversationScriptViewDisposed);
            conversationListViewDisposedDelegate += new EventHandler(ConversationListViewDisposed);
            conversationChangedDelegate += new EventHandler(ConversationChanged);
            conversationResetChangedDelegate += new EventHandler(ConversationResetChanged);

            // When the main form itself activates, the sender is neither view type, so
            // FocusChanged changes nothing and raises no event.
            mainForm.Activated += FocusChanged;
        }

        public void CloseAllViews()
        {
            // Each loop ends only once closing a view has led to its removal from the list, which
            // happens in the Disposed handlers.
            while (conversationsScriptViews.Any())
            {
                conversationsScriptViews.First().Close();
            }
            while (conversationsListViews.Any())
            {
                conversationsListViews.First().Close();
            }
        }

        private void FocusChanged(object sender, EventArgs e)
        {
            // Only one of the two active fields is set at a time; the other is cleared.
            var listView = sender as ConversationListView.ConversationListView;
            var writerView = sender as ConversationScriptWriterDockedView;
            ConversationModel conversationModel = null;
            if (listView != null)
            {
                this.activeListView = listView;
                this.activeScriptWriterView = null;
                conversationModel = listView.ConversationModel;
            }
            else if (writerView != null)
            {
                this.activeListView = null;
                this.activeScriptWriterView = writerView;
                conversationModel = writerView.View.ConversationModel;
            }

            if (conversationModel != null && CurrentViewChanged != null)
            {
                // The conversation model, not the view, is passed as sender.
                CurrentViewChanged(conversationModel, new EventArgs());
            }
        }

        /// <summary>
        /// Builds and shows a new view even if one already exists for the model;
        /// FindOrCreateScriptView is the path that reuses an existing view.
        /// </summary>
        public void CreateNewScriptView(RENNOTIX.Apps.Sweet.SweetDLL.Core.ConversationModel conversationModel)
        {
            ConversationScriptWriterDockedView DockedScriptWriteView = new ConversationScriptWriterDockedView(mainForm, conversationModel);
            DockedScriptWriteView.Activated += FocusChanged;
            SetEditControlProperties(DockedScriptWriteView, DockedScriptWriteView.View, conversationModel);
            DockedScriptWriteView.Disposed += conversationScriptViewDisposedDelegate;
            DockedScriptWriteView.Show(dockPanel);
            // Each view adds its own subscription to the model's events, so a model shown in two
            // views runs each handler twice per event.
            conversationModel.ConversationChanged += conversationChangedDelegate;
            conversationModel.ConversationResetChanged += conversationResetChangedDelegate;
            conversationsScriptViews.Add(DockedScriptWriteView);
        }

        public void CreateNewListView(RENNOTIX.Apps.Sweet.SweetDLL.Core.ConversationModel conversationModel)
        {
            ConversationListView.ConversationListView listView = new ConversationListView.ConversationListView(conversationModel);
            listView.Activated += FocusChanged;
            SetEditControlProperties(listView, listView.ListView, conversationModel);
            listView.Disposed += conversationListViewDisposedDelegate;
            listView.Show(dockPanel);
            conversationModel.ConversationChanged += conversationChangedDelegate;
            conversationModel.ConversationResetChanged += conversationResetChangedDelegate;
            conversationsListViews.Add(listView);
        }

        public void FindOrCreateScriptView(RENNOTIX.Apps.Sweet.SweetDLL.Core.ConversationModel conversationModel)
        {
            // try to find existing
            for (int i = 0; i < conversationsScriptViews.Count; ++i)
            {
                // Matches on the model instance through ==; an existing view is shown again and
                // focused instead of being duplicated.
                if (conversationsScriptViews[i].View.ConversationModel == conversationModel)
                {
                    conversationsScriptViews[i].Show(dockPanel);
                    conversationsScriptViews[i].Focus();
                    return;
                }
            }

            // if last loop didn't find existing, create a new one
            CreateNewScriptView(conversationModel);
        }

        public void FindOrCreateListView(RENNOTIX.Apps.Sweet.SweetDLL.Core.ConversationModel conversationModel)
        {
            // try to find existing
            for (int i = 0; i < conversationsListViews.Count; ++i)
            {
                if (conversationsListViews[i].ConversationModel == conversationModel)
                {
                    conversationsListViews[i].Show(dockPanel);
                    conversationsListViews[i].Focus();
                    return;
                }
            }

            // if last loop didn't find existing, create a new one
            CreateNewListView(conversationModel);
        }

        public void RemoveAllConversationViews(RENNOTIX.Apps.Sweet.SweetDLL.Core.ConversationModel conversationModel)
        {
            // Views of the model are disposed directly here, with their handlers unhooked inside
            // the RemoveAll predicate.
            conversationsScriptViews.RemoveAll(c =>
            {
                if (c.View.ConversationModel == conversationModel)
                {
                    // Detaching Disposed before Dispose keeps the disposal handler from also
                    // editing the list while RemoveAll is iterating over it.
                    c.Disposed -= conversationScriptViewDisposedDelegate;
                    c.GotFocus -= FocusChanged;
                    c.View.ConversationModel.ConversationChanged -= conversationChangedDelegate;
                    c.View.ConversationModel.ConversationResetChanged -= conversationResetChangedDelegate;
                    c.Dispose();
                    return true;
                }
                return false;
            });

            conversationsListViews.RemoveAll(c =>
            {
                if (c.ConversationModel == conversationModel)
                {
                    c.Disposed -= conversationListViewDisposedDelegate;
                    c.GotFocus -= FocusChanged;
                    c.ConversationModel.ConversationChanged -= conversationChangedDelegate;
                    c.ConversationModel.ConversationResetChanged -= conversationResetChangedDelegate;
                    c.Dispose();
                    return true;
                }
                return false;
            });
        }

        public void RenameAllConversationViews(RENNOTIX.Apps.Sweet.SweetDLL.Core.ConversationModel conversation)
        {
            // take all the views that show this conversation..
            foreach (ConversationScriptWriterDockedView view in conversationsScriptViews.Where(view => view.View.ConversationModel == conversation))
            {
                // Re-applies tab text and editor state so the tab shows the model's current name,
                // modified flag and lock state.
                SetEditControlProperties(view, view.View, conversation);
            }

            foreach (ConversationListView.ConversationListView view in conversationsListViews.Where(view => view.ConversationModel == conversation))
            {
                SetEditControlProperties(view, view.ListView, conversation);
            }
        }

        public void ReloadViewsForConversation(RENNOTIX.Apps.Sweet.SweetDLL.Core.ConversationModel conversation)
        {
            // These queries are lazy and are evaluated only inside ReloadViews.
            var scriptViews = from view in conversationsScriptViews
                              where view.View.ConversationModel == conversation
                              select view;
            var listViews = from view in conversationsListViews
                            where view.ConversationModel == conversation
                            select view;
            ReloadViews(scriptViews, listViews);
        }

        public void ReloadAllViews()
        {
            ReloadViews(conversationsScriptViews, conversationsListViews);
        }

        private void ReloadViews(IEnumerable<ConversationScriptWriterDockedView> scriptViews, IEnumerable<ConversationListView.ConversationListView> listViews)
        {
            // Passes each view's ReloadData to EnumerableUtil.ForEach; script views go through
            // their inner View.
            EnumerableUtil.ForEach(scriptViews, v => v.View.ReloadData());
            EnumerableUtil.ForEach(listViews, v => v.ReloadData());
        }

        private void ConversationScriptViewDisposed(object sender, EventArgs e)
        {
            var dockedView = sender as ConversationScriptWriterDockedView;
            // Clears the active reference so ActiveScriptWriterView does not keep returning a
            // disposed view.
            if (activeScriptWriterView == dockedView)
            {
                activeScriptWriterView = null;
            }
            for (int i = 0; i < conversationsScriptViews.Count; ++i)
            {
                if (conversationsScriptViews[i] == dockedView)
                {
                    // Drops this view's handlers, including the model subscription it added, then
                    // removes the view from the list.
                    conversationsScriptViews[i].GotFocus -= FocusChanged;
                    conversationsScriptViews[i].Disposed -= conversationScriptViewDisposedDelegate;
                    conversationsScriptViews[i].View.ConversationModel.ConversationChanged -= conversationChangedDelegate;
                    conversationsScriptViews[i].View.ConversationModel.ConversationResetChanged -= conversationResetChangedDelegate;
                    conversationsScriptViews.RemoveAt(i);
                }
            }
        }

        private void ConversationListViewDisposed(object sender, EventArgs e)
        {
            var listView = sender as ConversationListView.ConversationListView;
            // Same steps as for script views: clear the active reference, then unhook and remove
            // the matching list view.
            if (activeListView == listView)
            {
                activeListView = null;
            }
            for (int i = 0; i < conversationsListViews.Count; ++i)
            {
                if (conversationsListViews[i] == listView)
                {
                    conversationsListViews[i].GotFocus -= FocusChanged;
                    conversationsListViews[i].Disposed -= conversationListViewDisposedDelegate;
                    conversationsListViews[i].ConversationModel.ConversationChanged -= conversationChangedDelegate;
                    conversationsListViews[i].ConversationModel.ConversationResetChanged -= conversationResetChangedDelegate;
                    conversationsListViews.RemoveAt(i);
                }
            }
        }

        private void ConversationChanged(object sender, EventArgs e)
        {
            // When raised off the UI thread, Invoke reruns this handler synchronously on the main
            // form's thread before any control is touched.
            if (mainForm.InvokeRequired)
            {
                mainForm.Invoke((Action)(() => ConversationChanged(sender, e)));
                return;
            }

            var conversationModel = sender as ConversationModel;

            RenameAllConversationViews(conversationModel);
            // Also refreshes the solution explorer entry for the model's file path.
            mainForm.RefreshSolutionExplorerForOneFile(conversationModel.FullPath);
        }

        private static void SetEditControlProperties(DockContent dockContent, Control editorControl, ConversationModel conversationModel)
        {
            // Same marshalling, onto the thread that owns the dock content.
            if (dockContent.InvokeRequired)
            {
                dockContent.Invoke((Action)(() => SetEditControlProperties(dockContent, editorControl, conversationModel)));
                return;
            }

            // Example: name "Intro", modified and locked, gives the tab text "Intro* - LOCKED" and
            // a disabled editor; a later call after unlocking enables the editor again.
            dockContent.TabText = conversationModel.Name;
            if (conversationModel.Modified)
            {
                dockContent.TabText += "*";
            }

            if (conversationModel.IsLocked)
            {
                dockContent.TabText += " - LOCKED";
                editorControl.Enabled = false;
            }
            else
            {
                editorControl.Enabled = true;
            }
        }

        private void ConversationResetChanged(object sender, EventArgs e)
        {
            // Only updates tab text and editor state, without the solution explorer refresh done
            // in ConversationChanged.
            var conversationModel = sender as ConversationModel;
            RenameAllConversationViews(conversationModel);
        }
    }
}
