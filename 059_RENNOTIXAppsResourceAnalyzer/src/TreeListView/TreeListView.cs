/*
 * A TreeView whose rows can line up under a shared GridViewColumnCollection. Every container is a
 * TreeListViewItem that knows its depth, and LevelToIndentConverter turns that depth into a left
 * margin.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace RENNOTIX.Apps.ResourceAnalyzer.TreeListView
{
	public class LevelToIndentConverter : IValueConverter
	{
		private const double INDENT_SIZE = 19.0;

		public object Convert(object o, System.Type type, object parameter, System.Globalization.CultureInfo culture)
		{
			// Level 2 gives a left margin of 2 × 19 = 38.
			return new Thickness((int)o * INDENT_SIZE, 0, 0, 0);
		}

		public object ConvertBack(object o, System.Type type, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new System.NotSupportedException();
		}
	}

	public class TreeListView : TreeView
	{
		public GridViewColumnCollection Columns { get; set; }

		public TreeListView()
			: base()
		{
			this.Columns = new GridViewColumnCollection();
		}

		protected override DependencyObject GetContainerForItemOverride()
		{
			return new TreeListViewItem();
		}

		/// <summary>
		/// Makes the tree wrap plain items in TreeListViewItem, so Level is available at every
		/// depth.
		/// </summary>
		protected override bool IsItemItsOwnContainerOverride(object item)
		{
			return item is TreeListViewItem;
		}
	}

	public class TreeListViewItem : TreeViewItem
	{
		/// <summary>
		/// -1 means not yet computed; once read, the value is cached.
		/// </summary>
		private int _level = -1;

		public int Level
		{
			get
			{
				if (_level == -1)
				{
                    TreeListViewItem parent = ItemsControl.ItemsControlFromItemContainer(this) as TreeListViewItem;
					// Top-level items have the TreeListView as their owner, not a
					// TreeListViewItem, so they get 0.
					_level = (parent != null) ? parent.Level + 1 : 0;
				}
				return _level;
			}
		}

		protected override DependencyObject GetContainerForItemOverride()
		{
			return new TreeListViewItem();
		}

		protected override bool IsItemItsOwnContainerOverride(object item)
		{
			return item is TreeListViewItem;
		}

		public static TreeListViewItem Create(object Header)
		{
            return new TreeListViewItem() { Header = Header };
        }
	}
}
