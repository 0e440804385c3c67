/*
 * Carries one tooltip query from the list box to its subscribers. It holds the hovered item index,
 * the painter's hit-test data and whether the item's text overflowed, plus a ToolTipText slot that
 * handlers fill and that stays null when none does.
 */
namespace RENNOTIX.Tools.Editor.Views.EngineConnections
{
	internal sealed class GetToolTipTextEventArgs {
		private readonly bool widthOverflow;
		private readonly int itemIndex;
		private readonly object linkData;

		public GetToolTipTextEventArgs (int itemIndex, object linkData, bool widthOverflow)
		{
			this.itemIndex = itemIndex;
			this.widthOverflow = widthOverflow;
			this.linkData = linkData;
		}

		public int ItemIndex
		{
			get {
				return itemIndex;
			}
		}

		public object LinkData
		{
			get {
				return linkData;
			}
		}

		public bool WidthOverflow {
			get {
				return
					widthOverflow;
			}
		}

		public string ToolTipText {
			get;
			set;
		}
	}

}
