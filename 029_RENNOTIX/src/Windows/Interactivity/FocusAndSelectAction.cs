using System;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace RENNOTIX.Windows.Interactivity
{
    /// <summary>
    /// An action that applies the Focus and SelectAll operations to a text box.
    /// </summary>
    public class FocusAndSelectAction : TriggerAction<TextBox>
    {
        /// <summary>
        /// Invoked when this action is called.
        /// </summary>
        /// <param name="parameter"> The parameter of this action, unused. </param>
        protected override void Invoke(object parameter)
        {
            if (AssociatedObject != null)
            {
                // The call is queued on the dispatcher, so focus and selection run after the
                // triggering event has finished.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    AssociatedObject.Focus();
                    AssociatedObject.SelectAll();
                }));
            }
        }
    }
}
