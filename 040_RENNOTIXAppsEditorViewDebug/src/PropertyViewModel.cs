/*
 * Holds a fixed name and value pair for a debug property list, with a sort key that callers can
 * set later.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace RENNOTIX.Apps.Editor.View.Debug
{
	[DebuggerDisplay("{Name}, {Value}")]
	public class PropertyViewModel : INotifyPropertyChanged
	{
		private int sort;

		public PropertyViewModel(string name, string value)
		{
			Name = name;
			Value = value;
			// int.MaxValue marks an entry with no order, so HasOrder stays false until Sort is
			// given any other value.
			sort = int.MaxValue;
		}

		public string Name { get; private set; }

		public string Value { get; private set; }

		public bool HasOrder => Sort != int.MaxValue;

		public int Sort
		{
			get
			{
				return sort;
			}

			set
			{
				sort = value;
				OnPropertyChanged();
				// HasOrder is derived from Sort, so its change is raised as well for bound views.
				OnPropertyChanged(nameof(HasOrder));
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
