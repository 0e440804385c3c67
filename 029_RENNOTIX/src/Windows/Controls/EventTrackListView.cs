/*
 * Shows a timeline of event tracks and keeps every track in step with the timeline values bound to
 * it. Replacing TracksSource, or any change reported by a source collection, discards all track
 * items and recreates them, each bound by property name to one track model. Changing Duration,
 * FramesPerSecond, TimeOffset or TimeScale makes every track recalculate its layout. The other
 * properties are only stored for readers. Rectangle selection runs as three internal calls in a
 * fixed order: InitSelectionRect on press, UpdateSelectionRect while moving, ApplySelectionRect on
 * release. EventTrackListViewEventItem is the container for one event; it binds to the event's
 * view model and re-raises some property changes as CLR events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using RENNOTIX.Windows.Undo;

namespace RENNOTIX.Windows.Controls
{
    /// <summary>
    /// Timeline of event tracks: one EventTrackListViewTrackItem a track of TracksSource, sharing the
    /// time offset, scale, duration and the current time; a left drag on empty track space draws a
    /// rectangle that selects the events under it.
    /// </summary>
    public class EventTrackListView : Control
    {
        /// <summary>
        /// Setting this moves the collection-change subscription from the old source to the new one
        /// and rebuilds all tracks.
        /// </summary>
        public static readonly DependencyProperty TracksSourceProperty = DependencyProperty.Register("TracksSource", typeof(IEnumerable), typeof(EventTrackListView), new PropertyMetadata(null, OnTracksSourceChanged));
        public static readonly DependencyProperty TrackStyleProperty = DependencyProperty.Register("TrackStyle", typeof(Style), typeof(EventTrackListView));
        /// <summary>
        /// Two-way by default, so a binding to CurrentTime writes back to its source without
        /// setting Mode.
        /// </summary>
        public static readonly DependencyProperty CurrentTimeProperty = DependencyProperty.Register("CurrentTime", typeof(double), typeof(EventTrackListView), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty DragItemCurrentTimeProperty = DependencyProperty.Register("DragItemCurrentTime", typeof(double), typeof(EventTrackListView), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        /// <summary>
        /// Duration, FramesPerSecond, TimeOffset and TimeScale share OnLayoutChanged, so each
        /// change relays out every track. FramesPerSecond defaults to 30 and TimeScale to 0.
        /// </summary>
        public static readonly DependencyProperty DurationProperty = DependencyProperty.Register("Duration", typeof(double), typeof(EventTrackListView), new PropertyMetadata(0.0, OnLayoutChanged));
        public static readonly DependencyProperty FramesPerSecondProperty = DependencyProperty.Register("FramesPerSecond", typeof(double), typeof(EventTrackListView), new PropertyMetadata(30.0, OnLayoutChanged));
        public static readonly DependencyProperty TimeOffsetProperty = DependencyProperty.Register("TimeOffset", typeof(double), typeof(EventTrackListView), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnLayoutChanged));
        public static readonly DependencyProperty TimeScaleProperty = DependencyProperty.Register("TimeScale", typeof(double), typeof(EventTrackListView), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnLayoutChanged));
        /// <summary>
        /// SnapToFrames, IsControllingPlayBackCursor and UndoContext have no change callback, so
        /// changing them triggers no relayout here.
        /// </summary>
        public static readonly DependencyProperty SnapToFramesProperty = DependencyProperty.Register("SnapToFrames", typeof(bool), typeof(EventTrackListView), new PropertyMetadata(true));
        public static readonly DependencyProperty IsControllingPlayBackCursorProperty = DependencyProperty.Register("IsControllingPlayBackCursor", typeof(bool), typeof(EventTrackListView), new PropertyMetadata(true));
        public static readonly DependencyProperty UndoContextProperty = DependencyProperty.Register("UndoContext", typeof(UndoContext), typeof(EventTrackListView));

        /// <summary>
        /// Attached flags that can be set on any element; they read false unless set.
        /// </summary>
        public static readonly DependencyProperty IsDurationResizeElementProperty = DependencyProperty.RegisterAttached("IsDurationResizeElement", typeof(bool), typeof(EventTrackListView), new PropertyMetadata(false));
        public static readonly DependencyProperty IsEventDragElementProperty = DependencyProperty.RegisterAttached("IsEventDragElement", typeof(bool), typeof(EventTrackListView), new PropertyMetadata(false));

        private StackPanel _panel = new StackPanel();
        /// <summary>
        /// Not hit-testable, so the selection rectangle drawn over the tracks never takes mouse
        /// input from them.
        /// </summary>
        private Canvas _overlay = new Canvas { IsHitTestVisible = false };
        /// <summary>
        /// Collapsed until a selection starts; it is a translucent blue with a solid blue outline.
        /// </summary>
        private Rectangle _selectionRect = new Rectangle { Stroke = Brushes.DodgerBlue, Fill = new SolidColorBrush(Color.FromArgb(40, 30, 144, 255)), Visibility = Visibility.Collapsed };
        private Point _selectionStart;
        /// <summary>
        /// Kept in the same order as _panel.Children, so layout and selection can reach the tracks
        /// without walking the visual tree.
        /// </summary>
        private List<EventTrackListViewTrackItem> _tracks = new List<EventTrackListViewTrackItem>();

        public EventTrackListView()
        {
            // The grid stacks the scrolling track panel and the overlay in one cell. The overlay
            // is added second, so it draws above the tracks.
            var grid = new Grid();
            grid.Children.Add(new ScrollViewer { Content = _panel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
            _overlay.Children.Add(_selectionRect);
            grid.Children.Add(_overlay);
            Template = new ControlTemplate(typeof(EventTrackListView)) { VisualTree = new FrameworkElementFactory(typeof(ContentPresenter)) };
            // AddVisualChild, together with the VisualChildrenCount and GetVisualChild overrides
            // below, makes the grid this control's single visual child so it is rendered and
            // hit-tested.
            AddVisualChild(grid);
            _root = grid;
        }

        private Grid _root;

        protected override int VisualChildrenCount { get { return 1; } }
        /// <summary>
        /// The index is ignored; with a count of one, the only valid index is 0.
        /// </summary>
        protected override Visual GetVisualChild(int index) { return _root; }

        /// <summary>
        /// Measure and arrange are passed straight to the grid, so the control's size is the grid's
        /// size.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            _root.Measure(constraint);
            return _root.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            _root.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        public IEnumerable TracksSource { get { return (IEnumerable)GetValue(TracksSourceProperty); } set { SetValue(TracksSourceProperty, value); } }
        public Style TrackStyle { get { return (Style)GetValue(TrackStyleProperty); } set { SetValue(TrackStyleProperty, value); } }
        public double CurrentTime { get { return (double)GetValue(CurrentTimeProperty); } set { SetValue(CurrentTimeProperty, value); } }
        public double DragItemCurrentTime { get { return (double)GetValue(DragItemCurrentTimeProperty); } set { SetValue(DragItemCurrentTimeProperty, value); } }
        public double Duration { get { return (double)GetValue(DurationProperty); } set { SetValue(DurationProperty, value); } }
        public double FramesPerSecond { get { return (double)GetValue(FramesPerSecondProperty); } set { SetValue(FramesPerSecondProperty, value); } }
        public double TimeOffset { get { return (double)GetValue(TimeOffsetProperty); } set { SetValue(TimeOffsetProperty, value); } }
        public double TimeScale { get { return (double)GetValue(TimeScaleProperty); } set { SetValue(TimeScaleProperty, value); } }
        public bool SnapToFrames { get { return (bool)GetValue(SnapToFramesProperty); } set { SetValue(SnapToFramesProperty, value); } }
        public bool IsControllingPlayBackCursor { get { return (bool)GetValue(IsControllingPlayBackCursorProperty); } set { SetValue(IsControllingPlayBackCursorProperty, value); } }
        public UndoContext UndoContext { get { return (UndoContext)GetValue(UndoContextProperty); } set { SetValue(UndoContextProperty, value); } }

        public static bool GetIsDurationResizeElement(DependencyObject obj) { return (bool)obj.GetValue(IsDurationResizeElementProperty); }
        public static void SetIsDurationResizeElement(DependencyObject obj, bool value) { obj.SetValue(IsDurationResizeElementProperty, value); }
        public static bool GetIsEventDragElement(DependencyObject obj) { return (bool)obj.GetValue(IsEventDragElementProperty); }
        public static void SetIsEventDragElement(DependencyObject obj, bool value) { obj.SetValue(IsEventDragElementProperty, value); }

        /// <summary>True while a track's mouse gesture sets the current time.</summary>
        public bool IsControllingTime { get; set; }

        /// <summary>
        /// True from InitSelectionRect until ApplySelectionRect.
        /// </summary>
        public bool IsSelectionRect { get; private set; }

        internal IEnumerable<EventTrackListViewTrackItem> TracksInternal { get { return _tracks; } }

        /// <summary>
        /// _selectionStart must be set before UpdateSelectionRect reads it, so the first rectangle
        /// has zero size at the press point.
        /// </summary>
        internal void InitSelectionRect(Point pos)
        {
            IsSelectionRect = true;
            _selectionStart = pos;
            UpdateSelectionRect(pos);
            _selectionRect.Visibility = Visibility.Visible;
        }

        internal void UpdateSelectionRect(Point pos)
        {
            // Rect built from two points normalises itself, so dragging up or left still gives a
            // positive size. For example, a start of (50,40) and a current point of (20,10) give
            // left 20, top 10, width 30, height 30.
            var rect = new Rect(_selectionStart, pos);
            Canvas.SetLeft(_selectionRect, rect.Left);
            Canvas.SetTop(_selectionRect, rect.Top);
            _selectionRect.Width = rect.Width;
            _selectionRect.Height = rect.Height;
        }

        /// <summary>
        /// Selects the events whose items meet the rectangle (a plain click selects none) and ends it.
        /// </summary>
        internal void ApplySelectionRect()
        {
            var rect = new Rect(Canvas.GetLeft(_selectionRect), Canvas.GetTop(_selectionRect), _selectionRect.Width, _selectionRect.Height);
            IsSelectionRect = false;
            _selectionRect.Visibility = Visibility.Collapsed;
            // Only when both sides are under 2 pixels does this count as a plain click. A 1 by 300
            // drag still selects.
            if (rect.Width < 2 && rect.Height < 2)
                return;

            // Selection only adds: events outside the rectangle keep their current state. Each
            // track with a hit event is marked selected as well.
            foreach (var track in _tracks)
            {
                foreach (var item in track.EventsInternal)
                {
                    // Hidden or collapsed events are skipped even when their position would fall
                    // inside the rectangle.
                    if (!item.IsVisible)
                        continue;
                    // Maps the event's own bounds into this view's coordinates so they can be
                    // compared with the rectangle. Partial overlap is enough; the event need not
                    // be fully enclosed.
                    var bounds = item.TransformToVisual(this).TransformBounds(new Rect(0, 0, item.ActualWidth, item.ActualHeight));
                    if (bounds.IntersectsWith(rect))
                    {
                        item.IsSelected = true;
                        track.IsSelected = true;
                    }
                }
            }
        }

        /// <summary>
        /// Every layout-affecting change recalculates all tracks, not only the ones affected.
        /// </summary>
        private static void OnLayoutChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            foreach (var track in ((EventTrackListView)d)._tracks)
                track.CalculateLayout();
        }

        private static void OnTracksSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = (EventTrackListView)d;
            var oldNcc = e.OldValue as INotifyCollectionChanged;
            // Unhooking the old collection stops its later changes from rebuilding this view. A
            // source without change notification is shown once and never rebuilt.
            if (oldNcc != null)
                oldNcc.CollectionChanged -= view.OnTracksCollectionChanged;
            var newNcc = e.NewValue as INotifyCollectionChanged;
            if (newNcc != null)
                newNcc.CollectionChanged += view.OnTracksCollectionChanged;
            view.GenerateTracks();
        }

        private void OnTracksCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any kind of change, whether add, remove, move or reset, rebuilds every track from
            // scratch rather than patching one.
            GenerateTracks();
        }

        private void GenerateTracks()
        {
            // The old tracks lose their EventsSource before they are dropped from the list and the
            // panel.
            foreach (var track in _tracks)
                track.EventsSource = null;
            _tracks.Clear();
            _panel.Children.Clear();
            // A null source leaves the view with no tracks.
            if (TracksSource == null)
                return;

            foreach (var trackModel in TracksSource)
            {
                var track = new EventTrackListViewTrackItem(this);
                // The DataContext lets the property-name bindings below resolve against the track
                // model. A missing property only leaves the track's default value, since WPF
                // binding failures do not throw.
                track.DataContext = trackModel;
                // TrackStyle is read only here. Because TrackStyleProperty has no change callback,
                // a later change styles only tracks built after the next rebuild.
                if (TrackStyle != null)
                    track.Style = TrackStyle;
                track.SetBinding(EventTrackListViewTrackItem.EventsSourceProperty, new Binding("Events"));
                // TwoWay, so ApplySelectionRect setting track.IsSelected writes the selection back
                // to the track model.
                track.SetBinding(EventTrackListViewTrackItem.IsSelectedProperty, new Binding("IsSelected") { Mode = BindingMode.TwoWay });
                track.SetBinding(EventTrackListViewTrackItem.AllowedResourceExtensionsProperty, new Binding("AllowedResourceExtensions"));
                track.SetBinding(EventTrackListViewTrackItem.AllowedResourceEventTypesProperty, new Binding("AllowedResourceEventTypes"));
                _tracks.Add(track);
                _panel.Children.Add(track);
            }
        }
    }

    /// <summary>
    /// The container of one event on a track, bound to the event's view model: where it starts, its
    /// drag position, its length as fractions of the take, and whether it is selected.
    /// </summary>
    public class EventTrackListViewEventItem : ContentControl
    {
        /// <summary>
        /// IsSelected, StartFraction, DragFraction and Duration bind two-way by default, so the
        /// plain bindings in the constructor write changes back to the event's view model.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(EventTrackListViewEventItem), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty StartFractionProperty = DependencyProperty.Register("StartFraction", typeof(double), typeof(EventTrackListViewEventItem), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPropertyChanged));
        public static readonly DependencyProperty DragFractionProperty = DependencyProperty.Register("DragFraction", typeof(double), typeof(EventTrackListViewEventItem), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPropertyChanged));
        public static readonly DependencyProperty DurationProperty = DependencyProperty.Register("Duration", typeof(double), typeof(EventTrackListViewEventItem), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPropertyChanged));
        /// <summary>
        /// HasDuration is only read from the view model; its binding is explicitly OneWay.
        /// </summary>
        public static readonly DependencyProperty HasDurationProperty = DependencyProperty.Register("HasDuration", typeof(bool), typeof(EventTrackListViewEventItem), new PropertyMetadata(false, OnPropertyChanged));

        /// <summary>
        /// Raised from OnPropertyChanged, so code holding an item can react to these values without
        /// its own property metadata.
        /// </summary>
        public event DependencyPropertyChangedEventHandler StartFractionChanged;
        public event DependencyPropertyChangedEventHandler DragFractionChanged;
        public event DependencyPropertyChangedEventHandler DurationChanged;
        public event DependencyPropertyChangedEventHandler HasDurationChanged;

        /// <summary>
        /// The bindings resolve against whatever DataContext the item gets. Setting them in the
        /// constructor gives every item them, however it is created.
        /// </summary>
        public EventTrackListViewEventItem()
        {
            SetBinding(IsSelectedProperty, new Binding("IsSelected"));
            SetBinding(StartFractionProperty, new Binding("StartFraction"));
            SetBinding(DragFractionProperty, new Binding("DragFraction"));
            SetBinding(DurationProperty, new Binding("Duration"));
            SetBinding(HasDurationProperty, new Binding("HasDuration") { Mode = BindingMode.OneWay });
        }

        public bool IsSelected { get { return (bool)GetValue(IsSelectedProperty); } set { SetValue(IsSelectedProperty, value); } }
        public double StartFraction { get { return (double)GetValue(StartFractionProperty); } set { SetValue(StartFractionProperty, value); } }
        public double DragFraction { get { return (double)GetValue(DragFractionProperty); } set { SetValue(DragFractionProperty, value); } }
        public double Duration { get { return (double)GetValue(DurationProperty); } set { SetValue(DurationProperty, value); } }
        public bool HasDuration { get { return (bool)GetValue(HasDurationProperty); } set { SetValue(HasDurationProperty, value); } }

        /// <summary>Whether the event was already selected when the current mouse press began.</summary>
        public bool WasSelected { get; private set; }

        /// <summary>
        /// The tunnelling preview runs before OnMouseDown, so WasSelected records the state before
        /// the press forces the event to be selected.
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            WasSelected = IsSelected;
            base.OnPreviewMouseDown(e);
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            // Any mouse button press selects this event. Other events are not deselected here.
            IsSelected = true;
            base.OnMouseDown(e);
        }

        /// <summary>
        /// Dispatches by property identity. WPF calls this only when the effective value actually
        /// changes.
        /// </summary>
        private static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var item = (EventTrackListViewEventItem)d;
            // Copying the delegate into a local before the null check means the invoked handler is
            // the one that was checked.
            DependencyPropertyChangedEventHandler handler = null;
            if (e.Property == StartFractionProperty) handler = item.StartFractionChanged;
            else if (e.Property == DragFractionProperty) handler = item.DragFractionChanged;
            else if (e.Property == DurationProperty) handler = item.DurationChanged;
            else if (e.Property == HasDurationProperty) handler = item.HasDurationChanged;
            if (handler != null)
                handler(item, e);
        }
    }
}
