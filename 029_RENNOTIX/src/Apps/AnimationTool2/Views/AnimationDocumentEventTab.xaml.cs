/*
 * Code-behind for the event tab of an animation document, which forwards Cut, Copy, Paste and
 * Delete routed commands and item double-clicks to the commands of the take currently selected in
 * the document view model. Each CanExecute handler reports false when no take can be resolved, and
 * otherwise passes the take command's own answer on. The matching Executed handler then calls that
 * same take command. The sender is passed as the command parameter throughout.
 */
namespace RENNOTIX.Apps.AnimationTool2.Views
{
    using RENNOTIX.Apps.AnimationTool2.ViewModels;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// AnimationDocumentEventTab.xaml 的交互逻辑
    /// </summary>
    public partial class AnimationDocumentEventTab : UserControl
    {
        public AnimationDocumentEventTab()
        {
            this.InitializeComponent();
        }

        #region Clipboard

        private void CanExecuteCutCommand(object sender, CanExecuteRoutedEventArgs e)
        {      
            AnimationTakeViewModel tvm = GetSelectedTake();
            // Checking tvm for null first keeps the take's command from being queried when the
            // DataContext is not a document view model or no take is selected.
            e.CanExecute = (tvm != null && tvm.CutCommand.CanExecute(sender));
        }

        private void ExecutedCutCommand(object sender, ExecutedRoutedEventArgs e)
        {
            AnimationTakeViewModel tvm = GetSelectedTake();

            tvm.CutCommand.Execute(sender);
        }

        private void CanExecuteCopyCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            AnimationTakeViewModel tvm = GetSelectedTake();

            e.CanExecute = (tvm != null && tvm.CopyCommand.CanExecute(sender));
        }

        private void ExecutedCopyCommand(object sender, ExecutedRoutedEventArgs e)
        {
            AnimationTakeViewModel tvm = GetSelectedTake();

            tvm.CopyCommand.Execute(sender);
        }

        private void CanExecutePasteCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            AnimationTakeViewModel tvm = GetSelectedTake();

            e.CanExecute = (tvm != null && tvm.PasteCommand.CanExecute(sender));
        }

        private void ExecutedPasteCommand(object sender, ExecutedRoutedEventArgs e)
        {
            AnimationTakeViewModel tvm = GetSelectedTake();

            tvm.PasteCommand.Execute(sender);
        }

        private void CanExecuteDeleteCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            AnimationTakeViewModel tvm = GetSelectedTake();

            e.CanExecute = (tvm != null && tvm.DeleteCommand.CanExecute(sender));
        }

        private void ExecutedDeleteCommand(object sender, ExecutedRoutedEventArgs e)
        {
            AnimationTakeViewModel tvm = GetSelectedTake();

            tvm.DeleteCommand.Execute(sender);
        }

        #endregion

        private void EventItemMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            AnimationTakeViewModel tvm = GetSelectedTake();

            // Marking the event handled only when a preview runs lets a double-click that cannot
            // preview keep routing to other handlers.
            if (tvm != null && tvm.PreviewEventCommand.CanExecute(sender))
            {
                e.Handled = true;

                tvm.PreviewEventCommand.Execute(sender);
            }
        }

        /// <summary>
        /// Resolves the selected take.
        /// </summary>
        /// <returns></returns>
        private AnimationTakeViewModel GetSelectedTake()
        {
            // Starts as null so that the method returns null both when the DataContext has another
            // type and when the document has no selected take.
            AnimationTakeViewModel tvm = null;

            // The as cast yields null instead of throwing when the DataContext is missing or has
            // another type.
            AnimationDocumentViewModel avm = (this.DataContext as AnimationDocumentViewModel);
            if (avm != null)
            {
                tvm = avm.SelectedTake;
            }

            return tvm;
        }
    }
}
