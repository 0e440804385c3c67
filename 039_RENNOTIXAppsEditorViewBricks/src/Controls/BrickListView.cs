/*
 * Turns a read-only, headerless DataGrid into a drag source and drop target for bricks. Setting
 * AllowBricksDrag attaches two mouse handlers. A press on an already selected cell is swallowed,
 * and moving with the left button held starts a Link drag carrying the selected bricks' resource
 * IDs and view models. On drag enter and drag over, the payload is rebuilt and handed to the
 * CheckCanDrop delegate to choose the effect. On drop, the same payload goes to the BricksDrop
 * delegate.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RENNOTIX.Tools.WPF.UIUtility;
using RENNOTIX.Tools.G2Utility;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Apps.Editor.View.Bricks.ViewModel;

namespace RENNOTIX.Apps.Editor.View.Bricks.Controls
{
	public class BrickListView : DataGrid
	{
		/// <summary>
		/// Defaults to false, so drag support stays off until set; every change runs
		/// OnAllowBricksDragChanged.
		/// </summary>
		public static readonly DependencyProperty AllowBricksDragProperty =
		  DependencyProperty.Register("AllowBricksDrag", typeof (bool), typeof (BrickListView),
		                              new UIPropertyMetadata(false, OnAllowBricksDragChanged));

		public delegate void BrickDropEventHandler(BrickDropEventArguments e);
		/// <summary>
		/// The handler answers by setting Value on the BoolArg it receives; EvaluateCanDrop creates
		/// it as false, so a handler that sets nothing refuses the drop.
		/// </summary>
		public delegate void CanDropHandler(BrickDropEventArguments brickDropEventArguments, BoolArg canDrop);		

		public CanDropHandler CheckCanDrop
		{
			get;
			set;
		}

		public BrickDropEventHandler BricksDrop
		{
			get;
			set;
		}

		/// <summary>
		/// Mutable holder that lets a CanDropHandler return its answer through a parameter.
		/// </summary>
		public class BoolArg
		{
			public BoolArg(bool value)
			{
				Value = value;
			}
			
			public bool Value
			{
				get;
				set;
			}
		}

		/// <summary>
		/// Each constructor copies its inputs into lists; a list left null marks that kind of data
		/// as absent, which HasResourceIds and HasBrickViewModels report.
		/// </summary>
		public class BrickDropEventArguments
		{
			public BrickDropEventArguments(IEnumerable<ResourceID> resourceIds_)
			{
				ResourceIds = resourceIds_.ToList();
				BrickViewModels = null;
			}
			
			public BrickDropEventArguments(IEnumerable<BrickViewModel> brickViewModels_)
			{
				ResourceIds = null;
				BrickViewModels = brickViewModels_.ToList();
			}

			public BrickDropEventArguments(IEnumerable<ResourceID> resourceIds_, IEnumerable<BrickViewModel> brickViewModels_)
			{
				ResourceIds = resourceIds_.ToList();
				BrickViewModels = brickViewModels_.ToList();
			}

			public bool HasResourceIds
			{
				get { return ResourceIds != null; }
			}

			public bool HasBrickViewModels
			{
				get { return BrickViewModels != null; }
			}

			/// <summary>
			/// Reads BrickViewModels with no null check, so with the resource-ID-only constructor
			/// Select is called on null and throws; test HasBrickViewModels first.
			/// </summary>
			public IEnumerable<RENNOTIX.Tools.Editor.Model.Files.BrickFile> BrickFiles
			{
				get { return BrickViewModels.Select(bvm => bvm.BrickFile); }
			}

			public List<ResourceID> ResourceIds
			{
				get;
				private set;
			}

			public List<BrickViewModel> BrickViewModels
			{
				get;
				private set;
			}
		}

		public BrickListView()
		{
			IsReadOnly = true;
			IsTextSearchEnabled = true;
			IsTextSearchCaseSensitive = false;

			HorizontalAlignment = HorizontalAlignment.Stretch;
			HorizontalContentAlignment = HorizontalAlignment.Stretch;
			VerticalContentAlignment = VerticalAlignment.Center;

			GridLinesVisibility = DataGridGridLinesVisibility.None;
			HeadersVisibility = DataGridHeadersVisibility.None;
            // Columns are never generated, so the user of the control must define them.
            AutoGenerateColumns = false;

			VerticalScrollBarVisibility = ScrollBarVisibility.Auto;

			Loaded += OnLoaded;
		}

		public bool AllowBricksDrag
		{
			get { return (bool) GetValue(AllowBricksDragProperty); }
			set { SetValue(AllowBricksDragProperty, value); }
		}

		/// <summary>
		/// WPF calls this only when the value actually changes, so setting true twice does not
		/// attach the handlers twice.
		/// </summary>
		private static void OnAllowBricksDragChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var unitListView = (BrickListView) d;
			var value = (bool) e.NewValue;
			if(value)
			{
				unitListView.PreviewMouseMove += unitListView.OnPreviewMouseMove;
				unitListView.PreviewMouseLeftButtonDown += unitListView.OnPreviewLeftButtonDown;
			}
			else
			{
				unitListView.PreviewMouseMove -= unitListView.OnPreviewMouseMove;
				unitListView.PreviewMouseLeftButtonDown -= unitListView.OnPreviewLeftButtonDown;
			}
		}

		protected override void OnDrop(DragEventArgs e)
		{
			base.OnDrop(e);
			
			if(e.Data == null)return;

			if(BricksDrop != null)
			{
				var areg = GetBrickDropArguments(e, e.Data);

				if(areg != null) BricksDrop(areg);
			}
		}

		/// <summary>
		/// Prefers the full BrickDropEventArguments format, which this control's own drags supply.
		/// Otherwise it falls back to a plain List&lt;ResourceID&gt;, keeping only IDs that
		/// Util.IsBrick accepts, so a list with no bricks still yields arguments, with an empty
		/// ResourceIds. Returns null when neither format is present.
		/// </summary>
		private static BrickDropEventArguments GetBrickDropArguments(DragEventArgs e, System.Windows.IDataObject dataObject)
		{
			BrickDropEventArguments areg = null;

			if(dataObject.GetDataPresent(typeof(BrickDropEventArguments)))
			{
				areg = (BrickDropEventArguments)dataObject.GetData(typeof(BrickDropEventArguments));
			}
			else if(dataObject.GetDataPresent(typeof(List<ResourceID>)))
			{
				// Reads e.Data, which both callers also pass as dataObject, so it is the same
				// object.
				var resIDsAll = (IEnumerable<ResourceID>)e.Data.GetData(typeof(List<ResourceID>));

				var resIDs = resIDsAll.Where(Util.IsBrick).ToList();

				areg = new BrickDropEventArguments(resIDs);
			}

			return areg;
		}

		private void OnPreviewMouseMove(object sender, MouseEventArgs args)
		{
			// Hovering without the left button held never starts a drag.
			if(args.LeftButton != MouseButtonState.Pressed)
			{
				return;
			}

			var fe = (FrameworkElement)sender;

			var bvms = SelectedItems.OfType<BrickViewModel>().ToArray();

			// Casts each BrickFile to EntityFile to read its ResourceID.
			var resourceIds =
			  bvms.Select(bvm =>
			     ((RENNOTIX.Tools.Editor.Model.Files.EntityFile)bvm.BrickFile).ResourceID).ToList();

			if(!resourceIds.IsEmpty())
			{
				// The payload carries two formats: a plain ID list for any target that asks for
				// List<ResourceID>, and the full arguments with view models, which
				// GetBrickDropArguments picks first.
				var args_ = new DataObject(typeof(List<ResourceID>), resourceIds);
				args_.SetData(typeof(BrickDropEventArguments), new BrickDropEventArguments(resourceIds, bvms));

				// DoDragDrop blocks until the drag ends; Link is one of the two effects
				// EvaluateCanDrop can allow.
				DragDrop.DoDragDrop(fe, args_, DragDropEffects.Link);
			}
		}

		protected override void OnDragOver(DragEventArgs e)
		{
			base.OnDragOver(e);

			EvaluateCanDrop(e);
		}

		protected override void OnDragEnter(DragEventArgs e)
		{
			base.OnDragEnter(e);

			EvaluateCanDrop(e);
		}

		/// <summary>
		/// Marks the event handled so the effect set here stands. The effect stays None unless both
		/// delegates are set, the data yields arguments and CheckCanDrop sets the BoolArg to true;
		/// then Copy or Link is offered.
		/// </summary>
		private void EvaluateCanDrop(DragEventArgs e)
		{
			e.Handled = true;
						
			var checker = CheckCanDrop;
					
			if(BricksDrop == null || checker == null)
			{
				e.Effects = DragDropEffects.None;
				return;
			}

			var evra = GetBrickDropArguments(e, e.Data);

			if(evra == null)
			{
				e.Effects = DragDropEffects.None;
				return;
			}

			var canDrop = new BoolArg(false);
            
			checker(evra, canDrop);

			e.Effects = canDrop.Value ? DragDropEffects.Copy | DragDropEffects.Link : DragDropEffects.None;
		}

		private void OnPreviewLeftButtonDown(object sender, MouseButtonEventArgs e)
		{   
			// With Ctrl or Shift held the press passes through, so the grid's multi-selection
			// clicks keep working.
			if(AllowBricksDrag && Keyboard.Modifiers == ModifierKeys.None)
			{
				var dataGridCell = Extensions.FindVisualViaLogicalObject<DataGridCell>(e.OriginalSource);
				
				if(dataGridCell != null && dataGridCell.IsSelected)
				{
					// Swallowing a press on an already selected cell keeps a multi-row selection
					// intact, so the following mouse move drags every selected row instead of the
					// grid reselecting just this one.
					e.Handled = true;
				}
			}
		}

		/// <summary>
		/// Gives the first column all the remaining width (one star); does nothing if no columns
		/// exist at load time.
		/// </summary>
		private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
		{
            if (Columns.Count > 0)
                Columns[0].Width = new DataGridLength(1, DataGridLengthUnitType.Star);
		}
	}
}
