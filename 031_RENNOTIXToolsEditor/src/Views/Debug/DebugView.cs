/*
 * A WPF tool window that, each time Show runs, takes a snapshot of the current document's files
 * and the current command context's undo stack into two tabbed lists. It subscribes to nothing, so
 * the lists stay as they are until Show is called again. A null document or context empties the
 * matching list, and Hide, the settings methods and Dispose do nothing.
 */
using System.Linq;
using System.Windows.Controls;
using RENNOTIX.Apps.Editor.View.WpfToolWindow;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Workspace;

namespace RENNOTIX.Apps.Editor.View.Debug
{
    /// <summary>
    /// Developer view (app option enableDeveloperMode): the files of the current document and
    /// the commands on its undo stack, read again each time the view is shown.
    /// </summary>
    public class DebugView : UserControl, IWpfToolWindow
    {
        /// <summary>
        /// DisplayMemberPath picks the view-model property shown as each row's text.
        /// </summary>
        private readonly ListBox files = new ListBox { DisplayMemberPath = "ResourceID" };
        private readonly ListBox commands = new ListBox { DisplayMemberPath = "Name" };

        public DebugView()
        {
            var tabs = new TabControl();
            tabs.Items.Add(new TabItem { Header = "Files", Content = files });
            tabs.Items.Add(new TabItem { Header = "Commands", Content = commands });
            Content = tabs;
        }

        public string Title
        {
            get { return "Debug"; }
        }

        public void Show()
        {
            EntityDocument document = Workspace.Instance.CurrentDocument;
            files.ItemsSource = document == null
                ? null
                : document.AllFiles.Select(file => new EntityFileViewModel(file, true)).ToList();
            CommandContext context = CommandManager.GetCommandContext();
            commands.ItemsSource = context == null
                ? null
                : context.UndoStack.Select(command => new CommandViewModel(command.CommandName)).ToList();
        }

        public void Hide()
        {
        }

        public void LoadSettings(string prefix, IUserSettings settings)
        {
        }

        public void SaveSettings(string prefix, IUserSettings settings)
        {
        }

        public void Dispose()
        {
        }
    }
}
