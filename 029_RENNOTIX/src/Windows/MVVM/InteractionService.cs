/*
 * Shows modal message boxes for messages, OK/Cancel confirmations, errors and exceptions, adding a
 * default caption when none is given; exported for MEF composition.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;

namespace RENNOTIX.Windows.MVVM
{
    [Export]
    public class InteractionService
    {
        public void ShowMessageDialog(string message, string caption = null)
        {
            MessageBox.Show(message, caption ?? "Message");
        }

        public bool ShowConfirmationDialog(string message, string caption = null)
        {
            MessageBoxResult result = MessageBox.Show(message, caption ?? "Confirmation", MessageBoxButton.OKCancel);
            // True only when OK is chosen; Cancel or closing the box gives false.
            return result == MessageBoxResult.OK;
        }

        public bool ShowErrorDialog(string message, string caption = null)
        {
            MessageBoxResult result = MessageBox.Show(message, caption ?? "Error", MessageBoxButton.OK);
            return result == MessageBoxResult.OK;
        }

        public void ShowExceptionDialog(Exception innerException, string caption = null)
        {
            // Shows the exception's message, or the caption text as the message when the exception
            // is null.
            MessageBox.Show(innerException?.Message ?? caption, caption ?? "Error");
        }
    }
}
