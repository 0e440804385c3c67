/*
 * Shows one track of an event timeline: for each item in EventsSource it creates an
 * EventTrackListViewEventItem on a named canvas in the template and lays it out horizontally from
 * its start fraction. Positions and widths are derived from the owning EventTrackListView's
 * TimeOffset, TimeScale and Duration, with 100 pixels per second at scale 1. Mouse input picks one
 * gesture per press (resize, drag, pan, zoom or scrubbing the current time with a selection
 * rectangle), tracks it in private flags and ends it on button release or capture loss. A drag
 * moves every selected event of every selected track through DragFraction and commits the new
 * start fractions in one undo transaction. Dropping a resource whose extension is allowed runs
 * AddResourceEventCommand with an event type and the resource. Containers exist only between
 * OnLoaded finding the template parts and OnUnloaded removing them, gated by _connected.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Apps.AnimationTool2.ViewModels;
using RENNOTIX.Windows.Undo;

namespace RENNOTIX.Windows.Controls
{
    public class EventTrackListViewTrackItem : Control
    {
        static EventTrackListViewTrackItem()
        {
            // Overrides the default style key so the theme style for this type supplies the
            // template; OnLoaded expects that template to contain elements named "_canvas" and
            // "_duration".
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(EventTrackListViewTrackItem), new FrameworkPropertyMetadata(typeof(EventTrackListViewTrackItem)));
        }

        /// <summary>
        /// IsSelected and EventsSource route their changes through OnDependencyPropertyChanged,
        /// which dispatches on the changed property.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(EventTrackListViewTrackItem), new PropertyMetadata(false, OnDependencyPropertyChanged));
        public static readonly DependencyProperty EventContainerStyleProperty = DependencyProperty.Register("EventContainerStyle", typeof(Style), typeof(EventTrackListViewTrackItem));
        public static readonly DependencyProperty DiscreteEventTemplateProperty = DependencyProperty.Register("DiscreteEventTemplate", typeof(DataTemplate), typeof(EventTrackListViewTrackItem));
        public static readonly DependencyProperty DurationEventTemplateProperty = DependencyProperty.Register("DurationEventTemplate", typeof(DataTemplate), typeof(EventTrackListViewTrackItem));
        public static readonly DependencyProperty EventsSourceProperty = DependencyProperty.Register("EventsSource", typeof(IEnumerable), typeof(EventTrackListViewTrackItem), new PropertyMetadata(null, OnDependencyPropertyChanged));
        public static readonly DependencyProperty AllowedResourceExtensionsProperty = DependencyProperty.Register("AllowedResourceExtensions", typeof(IList<string>), typeof(EventTrackListViewTrackItem));
        public static readonly DependencyProperty AllowedResourceEventTypesProperty = DependencyProperty.Register("AllowedResourceEventTypes", typeof(IList<string>), typeof(EventTrackListViewTrackItem));
        public static readonly DependencyProperty AddResourceEventCommandProperty = DependencyProperty.Register("AddResourceEventCommand", typeof(ICommand), typeof(EventTrackListViewTrackItem));

        /// <summary>
        /// Base horizontal resolution: at a time scale of 1, one second of timeline spans 100
        /// pixels, so every pixel/time conversion in the class multiplies or divides by
        /// TimeScaleInternal times this value.
        /// </summary>
        private readonly double PIXELS_PER_SECOND = 100.0;

        /// <summary>
        /// Raised from the IsSelected change callback, after this track has already cleared its own
        /// event selection where that applies.
        /// </summary>
        public event DependencyPropertyChangedEventHandler SelectedChanged; 

        #region Constructor

        /// <summary>
        /// The owner supplies shared timeline state (offset, scale, duration, frame rate, snapping,
        /// undo context) and the list of sibling tracks used for cross-track selection and
        /// dragging.
        /// </summary>
        public EventTrackListViewTrackItem(EventTrackListView owner)
        {
            _owner = owner;
            _generatedEvents = new Dictionary<object, EventTrackListViewEventItem>();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            // Losing capture in the middle of a gesture goes through the same commit path as a
            // button release, so a drag or resize is not left half-finished.
            LostMouseCapture += OnLostMouseCapture;
            AllowDrop = true;
        }
        
        #endregion

        #region Public properties
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public Style EventContainerStyle
        {
            get { return (Style)GetValue(EventContainerStyleProperty); }
            set { SetValue(EventContainerStyleProperty, value); }
        }

        public DataTemplate DiscreteEventTemplate
        {
            get { return (DataTemplate)GetValue(DiscreteEventTemplateProperty); }
            set { SetValue(DiscreteEventTemplateProperty, value); }
        }

        public DataTemplate DurationEventTemplate
        {
            get { return (DataTemplate)GetValue(DurationEventTemplateProperty); }
            set { SetValue(DurationEventTemplateProperty, value); }
        }

        public IEnumerable EventsSource
        {
            get { return (IEnumerable)GetValue(EventsSourceProperty); }
            set { SetValue(EventsSourceProperty, value); }
        }

        public IList<string> AllowedResourceExtensions
        {
            get { return (IList<string>)GetValue(AllowedResourceExtensionsProperty); }
            set { SetValue(AllowedResourceExtensionsProperty, value); }
        }

        public IList<string> AllowedResourceEventTypes
        {
            get { return (IList<string>)GetValue(AllowedResourceEventTypesProperty); }
            set { SetValue(AllowedResourceEventTypesProperty, value); }
        }

        public ICommand AddResourceEventCommand
        {
            get { return (ICommand)GetValue(AddResourceEventCommandProperty); }
            set { SetValue(AddResourceEventCommandProperty, value); }
        }
        #endregion

        #region Internal properties

        /// <summary>
        /// Exposes the generated containers, keyed internally by their data items, without the
        /// keys.
        /// </summary>
        internal IEnumerable<EventTrackListViewEventItem> EventsInternal
        {
            get { return _generatedEvents.Values; }
        }

        #endregion

        #region Input

        /// <summary>
        /// Walks from the hit element up to this track, recording any resize or drag handle met on
        /// the way and stopping at the first event container, so element holds that container
        /// afterwards when one was hit. A resize handle takes priority over a drag handle.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            var isEvent = false;
            EventTrackListViewEventItem eventItem = null;
            UIElement resizeElement = null;
            UIElement dragElement = null;

            var element = e.OriginalSource as DependencyObject;
            while (element != null && element != this)
            {
                if (EventTrackListView.GetIsDurationResizeElement(element))
                {
                    resizeElement = element as UIElement;
                }
                if (EventTrackListView.GetIsEventDragElement(element))
                {
                    dragElement = element as UIElement;
                }
                if (element is EventTrackListViewEventItem)
                {
                    isEvent = true;
                    eventItem = element as EventTrackListViewEventItem;
                    break;
                }
                element = System.Windows.Media.VisualTreeHelper.GetParent(element);
            }

            // Without Shift or Control, a click on empty track space or on an event for which
            // WasSelected is false clears the selection of every other event here and of every
            // other track; this track keeps its selection only if it already had it.
            if (eventItem == null || !eventItem.WasSelected)
            {
                if ((Keyboard.Modifiers & ModifierKeys.Shift) == 0 && (Keyboard.Modifiers & ModifierKeys.Control) == 0)
                {
                    foreach (var evt in _generatedEvents.Values)
                    {
                        if (eventItem != evt)
                        {
                            evt.IsSelected = false;
                        }
                    }
                    foreach (var trk in _owner.TracksInternal)
                    {
                        if (trk.IsSelected)
                        {
                            trk.IsSelected = (trk == this && IsSelected);
                        }
                    }
                }
            }
            IsSelected = true;

            // A gesture already in progress, on this track or in the owner, blocks starting
            // another one; selection above has still been updated.
            if (_repositioning || _scaling || _dragItem != null || _resizeItem != null || _owner.IsControllingTime || _owner.IsSelectionRect)
            {
                return;
            }

            _prevMousePos = e.GetPosition(this);
            // Gesture choice, in order: left button on an event with a handle starts resize or
            // drag; middle button pans; Alt plus right button zooms; otherwise left or right
            // scrubs the current time, and left also starts the owner's selection rectangle in
            // owner coordinates.
            if (isEvent && e.LeftButton == MouseButtonState.Pressed)
            {
                if (resizeElement != null)
                {
                    _resizeItem = element as EventTrackListViewEventItem;
                    // Stores the distance from the pointer to the container's right edge, so
                    // OnMouseMove can keep that edge under the pointer however far it moves.
                    _downOffset = Canvas.GetLeft(_resizeItem) + _resizeItem.Width - _prevMousePos.X;
                    Mouse.Capture(resizeElement);
                }
                else if (dragElement != null)
                {
                    _dragItem = element as EventTrackListViewEventItem;
                    // Stores the distance from the pointer to the container's left edge; the
                    // container itself is captured and its capture loss also ends the drag here.
                    _downOffset = Canvas.GetLeft(_dragItem) - _prevMousePos.X;
                    Mouse.Capture(_dragItem);
                    _dragItem.LostMouseCapture += OnLostMouseCapture;
                }
            }
            else if (e.MiddleButton == MouseButtonState.Pressed)
            {
                _repositioning = true;
                Mouse.Capture(this);
            }
            else if ((Keyboard.Modifiers & ModifierKeys.Alt) != 0 && e.RightButton == MouseButtonState.Pressed)
            {
                _scaling = true;
                Mouse.Capture(this);
            }
            else if (e.LeftButton == MouseButtonState.Pressed || e.RightButton == MouseButtonState.Pressed)
            {
                _owner.IsControllingTime = true;
                SetCurrentTimeFromPos(e.GetPosition(this).X);
                Mouse.Capture(this);
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    _owner.InitSelectionRect(e.GetPosition(_owner));
                }
            }
        }

        /// <summary>
        /// Each wheel notch adds or subtracts exactly 1 from the effective scale, whatever the
        /// delta size; for example scale 2 becomes 3 on a forward notch and 1 on a backward one.
        /// </summary>
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            var sign = e.Delta > 0 ? 1 : -1;
            var sc = TimeScaleInternal + 1 * sign;
            _owner.TimeScale = sc;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            var mousePos = e.GetPosition(this);
            if (_resizeItem != null)
            {
                // Because _downOffset is left + width - downX, this equals the original width plus
                // the pointer's travel; for example width 150 px dragged 50 px right gives 200 px,
                // which at scale 1 is 2 seconds.
                var offset = mousePos.X - Canvas.GetLeft(_resizeItem) + _downOffset;
                var newDur = offset / (TimeScaleInternal * PIXELS_PER_SECOND);

                // When snapping, both durations are rounded to whole frames and an unchanged frame
                // count skips the update, which avoids resetting the width on every small pointer
                // move.
                if (_owner.SnapToFrames)
                {
                    var prevEnd = _owner.TimeOffset + _resizeItem.Width / (TimeScaleInternal * PIXELS_PER_SECOND);
                    prevEnd = Math.Round(prevEnd * _owner.FramesPerSecond) / _owner.FramesPerSecond;
                    newDur = Math.Round(newDur * _owner.FramesPerSecond) / _owner.FramesPerSecond;
                    if (newDur == prevEnd)
                    {
                        return;
                    }
                }
                var fs = 1.0 / _owner.FramesPerSecond;
                // The duration is kept at one frame or more and otherwise capped at the owner's
                // duration; at 30 frames per second the minimum is about 0.033 s.
                if (newDur < fs) newDur = fs;
                else if (newDur > _owner.Duration - fs) newDur = _owner.Duration;
                offset = newDur * TimeScaleInternal * PIXELS_PER_SECOND;
                _resizeItem.Width = offset;
            }
            else if (_dragItem != null)
            {
                // offset is the container's new left edge in pixels, converted to an absolute time
                // by adding the view's TimeOffset.
                var offset = mousePos.X + _downOffset;
                var newTime = _owner.TimeOffset + offset / (TimeScaleInternal * PIXELS_PER_SECOND);
                if (_owner.SnapToFrames)
                {
                    var prevTime = _owner.TimeOffset + Canvas.GetLeft(_dragItem) / (TimeScaleInternal * PIXELS_PER_SECOND);
                    prevTime = Math.Round(prevTime * _owner.FramesPerSecond) / _owner.FramesPerSecond;
                    newTime = Math.Round(newTime * _owner.FramesPerSecond) / _owner.FramesPerSecond;
                    if (newTime == prevTime)
                    {
                        return;
                    }
                }
                var fs = 1.0 / _owner.FramesPerSecond;
                // The new start time is clamped to the timeline: below zero becomes zero, and
                // anything past the last frame becomes the owner's Duration.
                if (newTime < 0.0) newTime = 0.0;
                else if (newTime > _owner.Duration - fs) newTime = _owner.Duration;
                offset = -_owner.TimeOffset * TimeScaleInternal * PIXELS_PER_SECOND + (newTime * TimeScaleInternal * PIXELS_PER_SECOND);
                // newFrac reduces to newTime / Duration, the new start as a fraction of the
                // timeline; the fraction moved is measured against the dragged item's committed
                // StartFraction.
                var newFrac = _owner.TimeOffset / _owner.Duration + offset / (_owner.Duration * TimeScaleInternal * PIXELS_PER_SECOND);
                var movedFrac = newFrac - _dragItem.StartFraction;

                // Publishes the dragged item's current start in seconds on the owner.
                _owner.DragItemCurrentTime = newFrac * _owner.Duration;

                // Applies the same fractional shift to every selected event in every selected
                // track, so a multi-selection moves together; for example Duration 10, dragged
                // item at 0.3 moved to 4 s gives a shift of 0.1, so another selected event at 0.5
                // gets DragFraction 0.6. Each item of a selected track's EventsSource is cast to
                // AnimationEventViewModel, so they must be of that type.
                foreach (var trk in _owner.TracksInternal)
                {
                    if (trk.IsSelected)
                    {
                        foreach (AnimationEventViewModel entry in trk.EventsSource)
                        {
                            if (entry.IsSelected)
                            {
                                // Only DragFraction changes during the drag; StartFraction stays
                                // as it was until EndDrag, which keeps the undo step meaningful.
                                // Rounding to six places and clamping to [0, 1] keep fractions
                                // inside the timeline.
                                entry.DragFraction = Math.Round(entry.StartFraction + movedFrac, 6).Clamp<double>(0.0, 1.0);
                            }
                        }
                    }
                }
            }
            else if (_repositioning)
            {
                var deltaX = mousePos.X - _prevMousePos.X;
                // Panning shifts TimeOffset by the pointer travel divided by 100 px per second and
                // the scale, so content follows the pointer; for example dragging 100 px right at
                // scale 1 moves the view 1 s earlier.
                _owner.TimeOffset = _owner.TimeOffset - deltaX * 0.01 / TimeScaleInternal;
            }
            else if (_scaling)
            {
                // Zooming multiplies the scale by 1 plus 1% per pixel of horizontal travel since
                // the last move; for example 10 px right scales by 1.1, 10 px left by 0.9.
                var scale = 1 + (mousePos.X - _prevMousePos.X) * 0.01;
                _owner.TimeScale = TimeScaleInternal * scale;
            }
            else if (_owner.IsControllingTime)
            {
                SetCurrentTimeFromPos(e.GetPosition(this).X);
            }

            if (_owner.IsSelectionRect)
            {
                _owner.UpdateSelectionRect(e.GetPosition(_owner));
            }
            // Saved every move so pan and zoom work from per-move deltas rather than from the
            // press position.
            _prevMousePos = mousePos;
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            if (_resizeItem != null)
            {
                EndResize();
            }
            if (_dragItem != null)
            {
                EndDrag();
            }
            // Pan and zoom end only when their own button is no longer down, so releasing a
            // different button leaves them running.
            if (_repositioning && e.MiddleButton != MouseButtonState.Pressed)
            {
                _repositioning = false;
                Mouse.Capture(null);
            }
            if (_scaling && e.RightButton != MouseButtonState.Pressed)
            {
                _scaling = false;
                Mouse.Capture(null);
                // Marked handled so the right-button release that ends a zoom goes no further
                // along the route.
                e.Handled = true;
            }
            if (_owner.IsControllingTime)
            {
                Mouse.Capture(null);
                _owner.IsControllingTime = false;
            }
            if (_owner.IsSelectionRect)
            {
                Mouse.Capture(null);
                _owner.ApplySelectionRect();
            }
        }

        void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            if (_resizeItem != null)
            {
                EndResize();
            }
            if (_dragItem != null)
            {
                EndDrag();
            }
            if (_owner.IsSelectionRect)
            {
                Mouse.Capture(null);
                _owner.ApplySelectionRect();
            }

            _scaling = false;
            _repositioning = false;
        }

        /// <summary>
        /// Reads the container's current left edge back as a start fraction and compares it,
        /// rounded to six places, with the committed StartFraction to decide whether anything
        /// moved.
        /// </summary>
        void EndDrag()
        {
            var left = Canvas.GetLeft(_dragItem);
            var dragStartFraction = _owner.TimeOffset / _owner.Duration + left / (_owner.Duration * TimeScaleInternal * PIXELS_PER_SECOND);
            var immutDragStartFraction = Math.Round(_dragItem.StartFraction, 6).Clamp<double>(0.0, 1.0);
            var immutDragEndFraction = Math.Round(dragStartFraction, 6).Clamp<double>(0.0, 1.0);
            var eventsMoved = immutDragStartFraction != immutDragEndFraction;
            if (eventsMoved)
            {
                // The undo transaction is opened lazily on the first selected event, so a move
                // with no selected events records nothing, and all committed events share a single
                // "Move events" step.
                UndoTransaction ut = null;
                foreach (var trk in _owner.TracksInternal)
                {
                    if (trk.IsSelected)
                    {
                        foreach (AnimationEventViewModel entry in trk.EventsSource)
                        {
                            if (entry.IsSelected)
                            {
                                if (ut == null)
                                {
                                    ut = new UndoTransaction("Move events");
                                    _owner.UndoContext.BeginTransaction(ut);
                                }
                                // Commits the drag by copying each selected event's DragFraction
                                // into StartFraction.
                                entry.StartFraction = entry.DragFraction;
                            }
                        }
                    }
                }
                if (ut != null)
                    _owner.UndoContext.EndTransaction(ut);
            }
            Mouse.Capture(null);
            _dragItem = null;
        }

        /// <summary>
        /// Stores the new width as a fraction of the owner's duration, clamped to [0.01, 1]; for
        /// example 200 px at scale 1 on a 10 s timeline is 200 / 1000 = 0.2.
        /// </summary>
        void EndResize()
        {
            var left = Canvas.GetLeft(_resizeItem);
            var newDur = (_resizeItem.Width / (_owner.Duration * TimeScaleInternal * PIXELS_PER_SECOND)).Clamp(0.01, 1.0);

            _resizeItem.Duration = newDur;

            Mouse.Capture(null);
            _resizeItem = null;
        }

        /// <summary>
        /// Does nothing unless the owner reports that the playback cursor is being controlled. The
        /// position is clamped to the visible width, converted to seconds and clamped to [0,
        /// Duration]; for example TimeOffset 1, pos 250 px at scale 1 gives 3.5 s, which at 30 fps
        /// snaps to frame 105, still 3.5 s.
        /// </summary>
        void SetCurrentTimeFromPos(double pos)
        {
            if (_owner.IsControllingPlayBackCursor)
            {
                if (pos < 0.0) pos = 0.0;
                if (pos > ActualWidth) pos = ActualWidth;
                var newTime = _owner.TimeOffset + pos / (PIXELS_PER_SECOND * TimeScaleInternal);
                if (newTime < 0.0) newTime = 0.0;
                else if (newTime > _owner.Duration) newTime = _owner.Duration;
                if (_owner.SnapToFrames)
                {
                    newTime = Math.Round(newTime * _owner.FramesPerSecond) / (double)_owner.FramesPerSecond;
                }
                _owner.CurrentTime = newTime;
            }
        }

        #endregion

        #region Drag-drop

        protected override void OnPreviewDragEnter(DragEventArgs e)
        {
            // While a drag hovers, the current time follows the pointer so the drop position is
            // visible.
            SetCurrentTimeFromPos(e.GetPosition(this).X);
            // The drop is refused unless the data has a "ResourceID" entry whose extension is in
            // AllowedResourceExtensions; marking the event handled keeps that effect from being
            // overridden further along the route.
            if (!e.Data.GetDataPresent("ResourceID") || !IsResourceValid((ResourceID)e.Data.GetData("ResourceID")))
            {
                e.Effects = DragDropEffects.None;
            }
            e.Handled = true;
        }

        protected override void OnPreviewDragOver(DragEventArgs e)
        {
            SetCurrentTimeFromPos(e.GetPosition(this).X);
            if (!e.Data.GetDataPresent("ResourceID") || !IsResourceValid((ResourceID)e.Data.GetData("ResourceID")))
            {
                e.Effects = DragDropEffects.None;
            }
            e.Handled = true;
        }

        protected override void OnPreviewDrop(DragEventArgs e)
        {
            var resourceID = e.Data.GetData("ResourceID") as ResourceID;
            if (resourceID != null)
            {
                // With exactly one allowed event type the event is added at once; with several, a
                // popup menu lets the user pick one, and each item's click handler keeps its own
                // eventType. AllowedResourceEventTypes and AddResourceEventCommand must both be
                // set.
                if (AllowedResourceEventTypes.Count == 1)
                {
                    var tt = new Tuple<string, ResourceID>(AllowedResourceEventTypes[0], resourceID);
                    AddResourceEventCommand.Execute(tt);
                }
                else
                {
                    var menu = new ContextMenu();
                    foreach (var eventType in AllowedResourceEventTypes)
                    {                        
                        var menuItem = new MenuItem() { Header = eventType };                        
                        menuItem.Click += (sender, re) =>
                            {
                                var tt = new Tuple<string, ResourceID>(eventType, resourceID);
                                AddResourceEventCommand.Execute(tt);
                            };
                        menu.Items.Add(menuItem);
                    }
                    menu.IsOpen = true;
                }
            }
        }

        /// <summary>
        /// A null or empty extension list rejects every resource.
        /// </summary>
        bool IsResourceValid(ResourceID resourceID)
        {
            if (AllowedResourceExtensions == null || AllowedResourceExtensions.Count == 0 || AllowedResourceExtensions.IndexOf(resourceID.Extension) == -1)
            {
                return false;
            }
            return true;
        }

        #endregion

        #region Private interface

        /// <summary>
        /// Both template parts must be found before any container is built; otherwise _connected
        /// stays false and every later generate, layout or collection update is skipped.
        /// </summary>
        void OnLoaded(object sender, EventArgs e)
        {
            _canvas = VisualTreeHelperEx.FindChildByName(this, "_canvas") as Canvas;
            _duration = VisualTreeHelperEx.FindChildByName(this, "_duration");
            if (_canvas != null && _duration != null)
            {
                _connected = true;
            }

            if (_connected)
            {
                GenerateEvents();
                PositionDuration();
            }
        }

        /// <summary>
        /// Removes every container and unhooks their handlers when leaving the tree; a later reload
        /// rebuilds them from EventsSource.
        /// </summary>
        void OnUnloaded(object sender, EventArgs e)
        {
            if (_connected)
            {
                CleanupEvents();
                _canvas = null;
                _connected = false;
            }
        }

        /// <summary>
        /// Moves the collection-change subscription from the old source to the new one and rebuilds
        /// the containers; before load only the subscription changes, and OnLoaded builds the
        /// containers.
        /// </summary>
        void OnEventsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (oldValue != null)
            {
                var ncc = oldValue as INotifyCollectionChanged;
                if (ncc != null)
                {
                    ncc.CollectionChanged -= OnEventsCollectionChanged;
                }
                if (_connected)
                {
                    CleanupEvents();
                }
            }

            if (newValue != null)
            {
                var ncc = newValue as INotifyCollectionChanged;
                if (ncc != null)
                {
                    ncc.CollectionChanged += OnEventsCollectionChanged;
                }
                if (_connected)
                {
                    GenerateEvents();
                }
            }
        }

        void OnDiscreteEventTemplateChanged(DataTemplate oldTemplate, DataTemplate newTemplate)
        {
            foreach (var evtCont in _generatedEvents.Values)
            {
                evtCont.ContentTemplate = newTemplate;
            }
        }

        void OnDurationEventTemplateChanged(DataTemplate oldTemplate, DataTemplate newTemplate)
        {
            foreach (var evtCont in _generatedEvents.Values)
            {
                evtCont.ContentTemplate = newTemplate;
            }
        }

        void OnEventContainerStyleChanged(Style oldStyle, Style newStyle)
        {
            foreach (var eventItem in _generatedEvents.Values)
            {
                eventItem.Style = newStyle;
            }
        }

        /// <summary>
        /// Add, Remove, Replace and Move are applied item by item, removing old items before adding
        /// new ones, so a moved or replaced item gets a fresh container. A Reset removes every
        /// container.
        /// </summary>
        void OnEventsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!_connected) return;

            if (e.Action != NotifyCollectionChangedAction.Reset)
            {
                if (e.OldItems != null)
                {
                    foreach (var evtObj in e.OldItems)
                    {
                        RemoveEvent(evtObj);
                    }
                }
                if (e.NewItems != null)
                {
                    foreach (var evtObj in e.NewItems)
                    {
                        AddEvent(evtObj);
                    }
                }
            }
            else
            {
                CleanupEvents();
            }
        }

        /// <summary>
        /// Any of the four layout changes on a container repositions it; a DragFraction change
        /// places it at the drag fraction, while the other three place it at its committed
        /// StartFraction, so it shows at its real position again once the drag is committed.
        /// </summary>
        void OnEventLayoutPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var evtCont = sender as EventTrackListViewEventItem;
            var useDrag = e.Property == EventTrackListViewEventItem.DragFractionProperty;
            PositionEvent(evtCont, useDrag);
        }

        /// <summary>
        /// Deselecting the track also deselects all its events unless _internalDeselect is set.
        /// </summary>
        void OnSelectedChanged()
        {
            if (!IsSelected && !_internalDeselect)
            {
                foreach (var eventItem in _generatedEvents.Values)
                {
                    eventItem.IsSelected = false;
                }
            }
        }

        static void OnDependencyPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var track = sender as EventTrackListViewTrackItem;
            if (e.Property == IsSelectedProperty)
            {
                track.OnSelectedChanged();
                if (track.SelectedChanged != null)
                    track.SelectedChanged.Invoke(track, e);
            }
            else if (e.Property == EventsSourceProperty)
            {
                track.OnEventsSourceChanged(e.OldValue as IEnumerable, e.NewValue as IEnumerable);
            }
            else if (e.Property == DiscreteEventTemplateProperty)
            {
                track.OnDiscreteEventTemplateChanged(e.OldValue as DataTemplate, e.NewValue as DataTemplate);
            }
            else if (e.Property == DurationEventTemplateProperty)
            {
                track.OnDurationEventTemplateChanged(e.OldValue as DataTemplate, e.NewValue as DataTemplate);
            }
            else if (e.Property == EventContainerStyleProperty)
            {
                track.OnEventContainerStyleChanged(e.OldValue as Style, e.NewValue as Style);
            }
        }

        #region Drawing

        /// <summary>
        /// Each data item is both DataContext and Content of its container, and the template is
        /// chosen once from HasDuration at creation.
        /// </summary>
        void AddEvent(object obj)
        {
            var eventContainer = new EventTrackListViewEventItem();
            eventContainer.DataContext = obj;
            eventContainer.Content = obj;
            
            if (EventContainerStyle != null)
            {
                eventContainer.Style = EventContainerStyle;
            }
            if (eventContainer.HasDuration)
            {
                eventContainer.ContentTemplate = DurationEventTemplate;
            }
            else
            {
                eventContainer.ContentTemplate = DiscreteEventTemplate;
            }
            eventContainer.DragFractionChanged += OnEventLayoutPropertyChanged;
            eventContainer.StartFractionChanged += OnEventLayoutPropertyChanged;
            eventContainer.HasDurationChanged += OnEventLayoutPropertyChanged;
            eventContainer.DurationChanged += OnEventLayoutPropertyChanged;

            _canvas.Children.Add(eventContainer);
            // Containers are keyed by the data item itself, so RemoveEvent finds them with the
            // item's own equality, and removing an item that was never added throws
            // KeyNotFoundException.
            _generatedEvents[obj] = eventContainer;

            PositionEvent(eventContainer);
        }

        void RemoveEvent(object obj)
        {
            var eventContainer = _generatedEvents[obj];
            eventContainer.DragFractionChanged -= OnEventLayoutPropertyChanged;
            eventContainer.StartFractionChanged -= OnEventLayoutPropertyChanged;
            eventContainer.HasDurationChanged -= OnEventLayoutPropertyChanged;
            eventContainer.DurationChanged -= OnEventLayoutPropertyChanged;
            eventContainer.DataContext = null;
            eventContainer.Content = null;

            _canvas.Children.Remove(eventContainer);
            _generatedEvents.Remove(obj);
        }

        void GenerateEvents()
        {
            if (EventsSource == null) return;
            foreach (var obj in EventsSource)
            {
                AddEvent(obj);
            }
        }

        void CleanupEvents()
        {
            // Keys are copied to a list first because RemoveEvent removes entries from the
            // dictionary being enumerated, which would otherwise throw.
            var items = _generatedEvents.Keys.ToList<object>();
            items.ForEach(i => { RemoveEvent(i); });
        }

        /// <summary>
        /// Reapplies the owner's current offset, scale and duration to every container and to the
        /// duration band; it does nothing before the template parts are found.
        /// </summary>
        internal void CalculateLayout()
        {
            if (_connected)
            {
                foreach (var evtCont in _generatedEvents.Values)
                {
                    PositionEvent(evtCont);
                }
                PositionDuration();
            }
        }

        void PositionEvent(EventTrackListViewEventItem container, bool dragging = false)
        {
            var fraction = dragging ? container.DragFraction : container.StartFraction;
            // left = (fraction * Duration - TimeOffset) * scale * 100; for example fraction 0.25
            // on an 8 s timeline with TimeOffset 1 and scale 2 gives (2 - 1) * 200 = 200 px.
            var left = -_owner.TimeOffset * TimeScaleInternal * PIXELS_PER_SECOND + fraction * _owner.Duration * TimeScaleInternal * PIXELS_PER_SECOND;
            Canvas.SetLeft(container, left);
            if (container.HasDuration)
            {
                // A container's Duration is a fraction of the whole timeline; for example 0.5 of 8
                // s at scale 2 is 4 s * 200 = 800 px. Discrete events keep whatever width their
                // style gives them.
                var width = (TimeScaleInternal * PIXELS_PER_SECOND) * container.Duration * _owner.Duration;
                container.Width = width;
            }
        }

        /// <summary>
        /// The duration band starts at time zero and spans the owner's whole Duration, matching the
        /// canvas height so it runs the full track.
        /// </summary>
        void PositionDuration()
        {
            var left = -_owner.TimeOffset * TimeScaleInternal * PIXELS_PER_SECOND;
            var width = _owner.Duration * TimeScaleInternal * PIXELS_PER_SECOND;
            
            Canvas.SetLeft(_duration, left);
            _duration.Height = _canvas.ActualHeight;
            _duration.Width = width;
        }

        #endregion

        /// <summary>
        /// A stored scale below 0.01 means "fit": the scale is then chosen so Duration plus 0.2 s
        /// fills the track's width; for example 1000 px and a 4.8 s duration give 10 / 5 = 2. A
        /// non-positive duration, or a fit below 0.01, falls back to 1.
        /// </summary>
        double TimeScaleInternal
        {
            get
            {
                var scale = _owner.TimeScale;

                if (scale < 0.01)
                {
                    double width = 1;
                    if (_owner.Duration > 0)
                    {
                        width = ((ActualWidth / PIXELS_PER_SECOND) / (_owner.Duration + 0.2));
                        if (width < 0.01) 
                            return 1;
                    }
                    return width;
                }

                return scale;
            }
        }

        #endregion

        #region Private data

        /// <summary>
        /// Gesture state: at most one of pan, zoom, drag or resize is started per press, and
        /// OnMouseDown refuses to start another while any is set.
        /// </summary>
        bool _scaling;
        bool _repositioning;
        EventTrackListViewEventItem _dragItem;
        EventTrackListViewEventItem _resizeItem;
        /// <summary>
        /// Pixel distance between the pointer at press time and the dragged item's left edge or the
        /// resized item's right edge.
        /// </summary>
        double _downOffset;
        Point _prevMousePos;

        EventTrackListView _owner;
        bool _connected;
        Canvas _canvas;
        FrameworkElement _duration;
        bool _internalDeselect;
        /// <summary>
        /// Maps each data item from EventsSource to the container created for it; it is filled only
        /// while _connected is true.
        /// </summary>
        Dictionary<object, EventTrackListViewEventItem> _generatedEvents;

        #endregion
    }
}
