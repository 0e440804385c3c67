/*
 * Passes a text box's text to a settable command when Return is pressed in it. The command is held
 * in a static PropertyRegister that is keyed by name and owner type.
 */
#region Using Directives

using System.Windows.Controls;

using System.Windows.Input;

using RENNOTIX.Apps.ResourceAnalyzer.Utility;

#endregion

namespace RENNOTIX.Apps.ResourceAnalyzer
{
	/// <summary>
	/// Interaktionslogik f¸r FilterControl.xaml
	/// </summary>
	public partial class FilterControl : UserControl
	{
		private static readonly PropertyRegister<ICommand> property = new PropertyRegister<ICommand>("OnReturnCommand", typeof(FilterControl));

		public FilterControl()
		{
			this.InitializeComponent();
		}

		private void OnKeyDownHandler(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				// Does nothing if no command is set or the key event did not come from a TextBox.
				if (this.OnReturnCommand != null && sender is TextBox)
				{
					string theText = ((TextBox)sender).Text;
					this.OnReturnCommand.Execute(theText);

				}
			}
		}

		public ICommand OnReturnCommand
		{
			get { return property.GetValue(this); }
			set { property.SetValue(value, this); }
		}		
	}
}
