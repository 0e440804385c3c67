/*
 * Hosts an external engine process inside a WPF control and keeps it in sync with the UI over a
 * loopback TCP connection. The constructor loads a Direct3D image type by reflection and opens a
 * listening socket on the first free port from 42000 up; a background loop accepts the engine's
 * connection and marshals connect and disconnect events to the UI thread. Once connected, every
 * dependency property value, the camera matrix and all items in ItemsSource are pushed to the
 * engine; later changes are sent as they happen. The engine calls back with new render surfaces
 * and runtime property values. Middle-mouse drags and the wheel edit a local camera matrix that is
 * resent after each change.
 */
using RENNOTIX.ComponentModel.Composition;
using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.G2Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Media.Animation;

namespace RENNOTIX.Windows.Controls
{
    /// <summary>
    /// Interaction logic for EngineView.xaml
    /// </summary>

    public partial class EngineView : UserControl
    {
        #region Dependency Property ManualEngineConnect

        /// <summary>
        /// ManualEngineConnect Dependency Property
        /// </summary>
        public static DependencyProperty ManualEngineConnectProperty =
            DependencyProperty.Register("ManualEngineConnect", typeof(bool), typeof(EngineView),
                new PropertyMetadata((bool)false, new PropertyChangedCallback(OnDependencyPropertyChanged)));

        /// <summary>
        /// Gets or sets the ManualEngineConnect property.
        /// </summary>
        public bool ManualEngineConnect
        {
            // Defaults to false, so loading the control launches the engine itself; turning this
            // on kills a running engine process and enables StartEngineCommand instead.
            get { return (bool)GetValue(EngineView.ManualEngineConnectProperty); }
            set { SetValue(EngineView.ManualEngineConnectProperty, value); }
        }

        #endregion

        #region Dependency Property ItemsSource

        /// <summary>
        /// ItemsSource Dependency Property
        /// </summary>
        public static DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(ObservableCollection<EngineViewItem>), typeof(EngineView),
                new PropertyMetadata((ObservableCollection<EngineViewItem>)null, new PropertyChangedCallback(OnDependencyPropertyChanged)));

        /// <summary>
        /// Gets or sets the ItemsSource property.
        /// </summary>
        public ObservableCollection<EngineViewItem> ItemsSource
        {
            // The collection whose items become engine entities; replacing it unhooks and deletes
            // the old items before hooking and creating the new ones.
            get { return (ObservableCollection<EngineViewItem>)GetValue(EngineView.ItemsSourceProperty); }
            set { SetValue(EngineView.ItemsSourceProperty, value); }
        }

        #endregion

        #region Dependency Property UpdateState

        /// <summary>
        /// UpdateState Dependency Property
        /// </summary>
        public static DependencyProperty UpdateStateProperty =
            DependencyProperty.Register("UpdateState", typeof(bool), typeof(EngineView),
                new PropertyMetadata((bool)true, new PropertyChangedCallback(OnDependencyPropertyChanged)));

        /// <summary>
        /// Gets or sets the UpdateState property.
        /// </summary>
        public bool UpdateState
        {
            // Sent as SetUpdateState on change and again on every new connection; defaults to
            // true.
            get { return (bool)GetValue(EngineView.UpdateStateProperty); }
            set { SetValue(EngineView.UpdateStateProperty, value); }
        }

        #endregion

        #region Dependency Property PlaySpeedModifier

        /// <summary>
        /// PlaySpeedModifier Dependency Property
        /// </summary>
        public static DependencyProperty PlaySpeedModifierProperty =
            DependencyProperty.Register("PlaySpeedModifier", typeof(double), typeof(EngineView),
                new PropertyMetadata((double)1.0, new PropertyChangedCallback(OnDependencyPropertyChanged)));

        /// <summary>
        /// Gets or sets the PlaySpeedModifier property.
        /// </summary>
        public double PlaySpeedModifier
        {
            // Stored as a double but sent to the engine as a float; defaults to 1.0.
            get { return (double)GetValue(EngineView.PlaySpeedModifierProperty); }
            set { SetValue(EngineView.PlaySpeedModifierProperty, value); }
        }

        #endregion
              
        #region Dependency Property OrthographicProjection

        /// <summary>
        /// OrthographicProjection Dependency Property
        /// </summary>
        public static DependencyProperty OrthographicProjectionProperty =
            DependencyProperty.Register("OrthographicProjection", typeof(bool), typeof(EngineView),
                new PropertyMetadata((bool)false, new PropertyChangedCallback(OnDependencyPropertyChanged)));

        /// <summary>
        /// Gets or sets the OrthographicProjection property.
        /// </summary>
        public bool OrthographicProjection
        {
            // Changing it resends only the projection flag, not the camera transform.
            get { return (bool)GetValue(EngineView.OrthographicProjectionProperty); }
            set { SetValue(EngineView.OrthographicProjectionProperty, value); }
        }

        #endregion

        #region Dependency Property LockCameraToEntity

        /// <summary>
        /// LockCameraToEntity Dependency Property
        /// </summary>
        public static DependencyProperty LockCameraToEntityProperty =
            DependencyProperty.Register("LockCameraToEntity", typeof(EntityID), typeof(EngineView),
                new PropertyMetadata(new EntityID(), new PropertyChangedCallback(OnDependencyPropertyChanged)));

        /// <summary>
        /// Gets or sets the LockCameraToEntity property.
        /// </summary>
        public EntityID LockCameraToEntity
        {
            // Defaults to a new EntityID; it is sent together with the two lock flags in a single
            // SetCameraLock call.
            get { return (EntityID)GetValue(EngineView.LockCameraToEntityProperty); }
            set { SetValue(EngineView.LockCameraToEntityProperty, value); }
        }

        #endregion

        #region Dependency Property LockCameraTranslation

        /// <summary>
        /// LockCameraTranslation Dependency Property
        /// </summary>
        public static DependencyProperty LockCameraTranslationProperty =
            DependencyProperty.Register("LockCameraTranslation", typeof(bool), typeof(EngineView),
                new PropertyMetadata((bool)true, new PropertyChangedCallback(OnDependencyPropertyChanged)));

        /// <summary>
        /// Gets or sets the LockCameraTranslation property.
        /// </summary>
        public bool LockCameraTranslation
        {
            // Defaults to true, while LockCameraRotation defaults to false; any change to any of
            // the three lock properties resends all three values.
            get { return (bool)GetValue(EngineView.LockCameraTranslationProperty); }
            set { SetValue(EngineView.LockCameraTranslationProperty, value); }
        }

        #endregion

        #region Dependency Property LockCameraRotation

        /// <summary>
        /// LockCameraRotation Dependency Property
        /// </summary>
        public static DependencyProperty LockCameraRotationProperty =
            DependencyProperty.Register("LockCameraRotation", typeof(bool), typeof(EngineView),
                new PropertyMetadata((bool)false, new PropertyChangedCallback(OnDependencyPropertyChanged)));

        /// <summary>
        /// Gets or sets the LockCameraRotation property.
        /// </summary>
        public bool LockCameraRotation
        {
            get { return (bool)GetValue(EngineView.LockCameraRotationProperty); }
            set { SetValue(EngineView.LockCameraRotationProperty, value); }
        }

        #endregion

        #region Dependency Property DebugSkeleton

        /// <summary>
        /// DebugSkeleton Dependency Property
        /// </summary>
        public static DependencyProperty DebugSkeletonProperty =
            DependencyProperty.Register("DebugSkeleton", typeof(bool), typeof(EngineView),
                new PropertyMetadata((bool)false, new PropertyChangedCallback(OnDependencyPropertyChanged)));

        /// <summary>
        /// Gets or sets the DebugSkeleton property.
        /// </summary>
        public bool DebugSkeleton
        {
            // One flag that drives two engine config keys, DebugSkeleton and DebugSkeletonTripods,
            // both set to "1" or "0".
            get { return (bool)GetValue(EngineView.DebugSkeletonProperty); }
            set { SetValue(EngineView.DebugSkeletonProperty, value); }
        }

        #endregion

        #region Dependency Property DebugSkeletonBoneNames

        /// <summary>
        /// DebugSkeletonBoneNames Dependency Property
        /// </summary>
        public static DependencyProperty DebugSkeletonBoneNamesProperty =
            DependencyProperty.Register("DebugSkeletonBoneNames", typeof(bool), typeof(EngineView),
                new PropertyMetadata((bool)false, new PropertyChangedCallback(OnDependencyPropertyChanged)));

        /// <summary>
        /// Gets or sets the DebugSkeletonBoneNames property.
        /// </summary>
        public bool DebugSkeletonBoneNames
        {
            // Sent as the DisplaySkeletonBoneNames config key, independent of DebugSkeleton.
            get { return (bool)GetValue(EngineView.DebugSkeletonBoneNamesProperty); }
            set { SetValue(EngineView.DebugSkeletonBoneNamesProperty, value); }
        }

        #endregion

        #region Dependency Property DisplayCharacterPosition

        /// <summary>
        /// DisplayCharacterPosition Dependency Property
        /// </summary>
        public static DependencyProperty DisplayCharacterPositionProperty =
            DependencyProperty.Register("DisplayCharacterPosition", typeof(bool), typeof(EngineView),
                new PropertyMetadata((bool)false, new PropertyChangedCallback(OnDependencyPropertyChanged)));

        /// <summary>
        /// Gets or sets the DisplayCharacterPosition property.
        /// </summary>
        public bool DisplayCharacterPosition
        {
            // Sent through its own SetDisplayCharacterPosition call rather than as a config
            // command.
            get { return (bool)GetValue(EngineView.DisplayCharacterPositionProperty); }
            set { SetValue(EngineView.DisplayCharacterPositionProperty, value); }
        }

        #endregion

        #region Command StartEngineCommand

        /// <summary>
        /// Created in the constructor as a DelegateCommand bound to the two methods below.
        /// </summary>
        public ICommand StartEngineCommand { get; private set; }

        /// <summary>
        /// The command can run only in manual mode while no engine is connected, so it cannot
        /// launch a second engine alongside a live connection.
        /// </summary>
        public bool CanExecuteStartEngineCommand(object parameter)
        {
            return ManualEngineConnect && !IsConnected;
        }

        public void ExecuteStartEngineCommand(object parameter)
        {
            StartEngineProcess();
        }

        #endregion
        
        /// <summary>
        /// Filled by SatisfyImportsOnce at the start of the constructor, before any code path that
        /// logs.
        /// </summary>
        [Import]
        private LogService _logService;
        
        /// <summary>
        /// Chosen once in CreateRemoteCallSite and passed to every engine launch as the CON_PORT
        /// argument, so a restarted engine connects back to the same listener.
        /// </summary>
        private int _port;
        /// <summary>
        /// Replaced by the background accept loop on each new connection and read from the UI
        /// thread; null until the first engine connects.
        /// </summary>
        private Connection _connection;
        /// <summary>
        /// The accept loop runs only while this is false.
        /// </summary>
        private bool _shutdown = false;
        /// <summary>
        /// Set and cleared only on the UI thread, in OnEngineConnect and OnEngineDisconnect; most
        /// transmit paths test it before sending.
        /// </summary>
        private bool _connected = false;

        /// <summary>
        /// Tracks whether OnRendering is subscribed to CompositionTarget.Rendering, so SetSurface
        /// never adds or removes the handler twice.
        /// </summary>
        private bool _validBackbuffer = false;

        /// <summary>
        /// Stays null when the interop DLL cannot be loaded or in design mode; SetSurface then
        /// ignores every surface the engine reports.
        /// </summary>
        private D3DImage _d3DImageEx;
        /// <summary>
        /// The engine process started by this control, or null when none was started or the last
        /// one exited while disconnected.
        /// </summary>
        private Process _engineProcess;

        /// <summary>
        /// The last mouse position seen during a middle-button drag; OnMouseMove turns the
        /// difference into a pan or rotate amount.
        /// </summary>
        private Point _previousMousePosition =
            new Point();        

        /// <summary>
        /// The starting camera pose. In WPF's Matrix3D layout the first three rows are the camera's
        /// X, Y and Z axes and OffsetX/Y/Z hold its position; the length of that position vector is
        /// used as the distance to the world origin when scaling pan and zoom.
        /// </summary>
        private Matrix3D _cameraTransform =
            new Matrix3D(0.921863151588497, -0.387515586452101, 4.87914932570696E-19, 0.0,
                        0.16499611187, 0.392510239603297, 0.904827052466019, 0.0,
                        -0.350634585874098, -0.834126718228857, 0.425779291565072, 0.0,
                        -0.953236940504272, -2.64050595712993, 2.27022039530526, 1.0);

        public EngineView()
        {
            // Imports must be satisfied first, because the catch block below logs through
            // _logService.
            CompositionHost.SatisfyImportsOnce(this);
            
            InitializeComponent();
            Loaded += new RoutedEventHandler(OnLoaded);
            Unloaded += new RoutedEventHandler(OnUnloaded);
            SizeChanged += new SizeChangedEventHandler(OnSizeChanged);
            MouseDown += new MouseButtonEventHandler(OnMouseDown);
            MouseUp += new MouseButtonEventHandler(OnMouseUp);
            MouseMove += new MouseEventHandler(OnMouseMove);
            MouseWheel += new MouseWheelEventHandler(OnMouseWheel);
            StartEngineCommand = new DelegateCommand(ExecuteStartEngineCommand, CanExecuteStartEngineCommand);

            if (DesignerProperties.GetIsInDesignMode(this) == false)
            {
                // Workaround the missing assembly metadata (genarated during the build process)
                try {
                    // The D3DImage subclass is created by name from a DLL in the application base
                    // directory; on failure the error is logged without rethrowing, and the
                    // control keeps working without a render surface.
                    Assembly interopAssembly = Assembly.LoadFrom(AppDomain.CurrentDomain.BaseDirectory + "\\Interop.D3DImageEx.dll");
                    _d3DImageEx = (D3DImage)interopAssembly.CreateInstance("System.Windows.Interop.D3DImageEx");
                    Image.Source = _d3DImageEx;
                } catch (Exception e) {
                    _logService.LogException("Could not load directx interop DLL", e, false);
                }
                				
                // Runs even when the interop load failed, so the socket is bound and _port is set
                // before OnLoaded can launch the engine.
                CreateRemoteCallSite();
            }
        }


        public bool IsConnected
        {
            get { return _connected; }
        }

        public int Port
        {
            get { return _port; }
        }

        public void ExecuteConfigCommand(string name, string value)
        {
            // Commands issued while no engine is connected are dropped, not queued;
            // OnEngineConnect does not replay them.
            if (_connection != null && _connection.Connected) {
                RemoteCallManager.Instance.CallNoReturn(_connection, "ExecuteConfigCommand", name, value);                        
            }
        }

        /// <summary>
        /// EventHandler when the element is loaded
        /// </summary>
        private void OnLoaded(object sender, EventArgs e)
        {
            /// if not manually connected, start the engine process when the window is loaded
            if (!ManualEngineConnect && _engineProcess == null) {
                // Skipped when a process already exists, so a reload of the control does not start
                // a second engine.
                StartEngineProcess();
            }
        }

        /// <summary>
        /// EventHandler when the element is unloaded
        /// </summary>
        private void OnUnloaded(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// EventHandler when the element size is changed for example from a resize
        /// </summary>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Before a connection exists the size is not sent here; OnEngineConnect sends it once
            // the engine connects.
            if (_connected) {
                TransmitViewportSize();
            }
        }

        /// <summary>
        /// EventHandler when a mouse button on this element is pressed
        /// </summary>
        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only the middle button starts a camera drag; capturing the mouse keeps move events
            // arriving when the pointer leaves the control.
            if (e.ChangedButton == MouseButton.Middle) {
                _previousMousePosition = e.GetPosition(this);
                Mouse.Capture(this);
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        /// <summary>
        /// EventHandler when a mouse button on this element is released
        /// </summary>
        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Releases the capture and cursor override taken in OnMouseDown.
            if (e.ChangedButton == MouseButton.Middle) {
                Mouse.OverrideCursor = null;
                Mouse.Capture(null);
            }
            // Any button release gives the control keyboard focus when it is focusable.
            if (Focusable)
                Focus();    
        }

        /// <summary>
        /// EventHandler when the mouse is moved over this element
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            // Each move event applies only the delta since the previous event, and the stored
            // position is reset at the end, so motion does not accumulate.
            if (e.MiddleButton == MouseButtonState.Pressed) {
                Point mousePosition = e.GetPosition(this);
                double dX = mousePosition.X - _previousMousePosition.X;
                double dY = e.GetPosition(this).Y - _previousMousePosition.Y;
                
                // Alt plus middle-drag pans; a plain middle-drag orbits.
                if (Keyboard.IsKeyDown(Key.LeftAlt)) {
                    Vector3D cameraOrigin = new Vector3D(_cameraTransform.OffsetX,
                                                         _cameraTransform.OffsetY,
                                                         _cameraTransform.OffsetZ);
                    // The distance from the camera to the world origin scales the pan, so it stays
                    // similar on screen at any distance. For example, a 10 pixel move at distance
                    // 5 gives 10 * 5 * 0.001 = 0.05 world units.
                    double actualFocalLength = cameraOrigin.Length;

                    Vector3D moveDirX = new Vector3D(_cameraTransform.M11,
                                                     _cameraTransform.M12,
                                                     _cameraTransform.M13);
                    
                    Vector3D moveDirY = new Vector3D(_cameraTransform.M21,
                                                     _cameraTransform.M22,
                                                     _cameraTransform.M23);
                    
                    // X is negated and Y is not, so dragging the mouse moves the scene the same
                    // way under the cursor.
                    moveDirX *= dX * actualFocalLength * -0.001;
                    moveDirY *= dY * actualFocalLength * 0.001;
                    _cameraTransform.Translate(moveDirX + moveDirY);

                }
                else {
                    // The pitch axis is the camera's own X axis, while the yaw below turns around
                    // world Z. Angles are in degrees, 0.2 per pixel, so a 10 pixel drag turns 2
                    // degrees.
                    Quaternion qX = new Quaternion(new Vector3D(_cameraTransform.M11,
                                                                _cameraTransform.M12,
                                                                _cameraTransform.M13), 
                                                   (dY * -0.2));
                    Quaternion qY = new Quaternion(new Vector3D(0, 0, 1),
                                                   (dX * -0.2));

                    // Rotating about the world origin orbits the camera around that point instead
                    // of turning it in place.
                    _cameraTransform.RotateAt(qY * qX, new Point3D(0, 0, 0));
                }

                TransmitCameraTransform();
                _previousMousePosition = e.GetPosition(this);
            }
        }

        private void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The camera's distance from the world origin sets the zoom step and the limits below.
            Vector3D origin = new Vector3D(_cameraTransform.OffsetX, 
                                           _cameraTransform.OffsetY,
                                           _cameraTransform.OffsetZ);
            double focalLength = origin.Length;

            // Zooming out stops once the camera is more than 50 units from the origin.
            if (e.Delta < 0 && focalLength > 50) return;

            // Moves along the camera's Z axis, scaled by distance. For a wheel notch of Delta 120
            // at distance 10, the step is 120 * -0.0005 * 10 = -0.6 times that axis.
            Vector3D chgVector =
                new Vector3D(_cameraTransform.M31,
                             _cameraTransform.M32,
                             _cameraTransform.M33) * e.Delta * -0.0005 * focalLength;

            if (e.Delta > 0) {
                // A zoom-in step that would leave the camera farther from the origin is dropped,
                // which keeps zoom-in from passing through the origin.
                if (focalLength < (origin + chgVector).Length) return;
            }
            _cameraTransform.Translate(chgVector);
            TransmitCameraTransform();
        }

        /// <summary>
        /// A single static callback serves every dependency property of this class and forwards to
        /// the instance method.
        /// </summary>
        private static void OnDependencyPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((EngineView)sender).OnPropertyChanged(e);
        }

        /// <summary>
        /// Dispatches by property identity; each branch pushes only the affected setting. The
        /// transmit methods return early when not connected, so changes made before a connection
        /// are picked up by OnEngineConnect.
        /// </summary>
        private void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.Property == ItemsSourceProperty)
            {
                OnItemsSourcePropertyChanged(e);
            }
            else if (e.Property == ManualEngineConnectProperty) {
                OnManualEngineConnectChanged();
            }
            else if (e.Property == OrthographicProjectionProperty) {
                TransmitCameraProjection();
            }
            else if (e.Property == LockCameraToEntityProperty) {
                TransmitCameraLock();
            }
            else if (e.Property == LockCameraTranslationProperty) {
                TransmitCameraLock();
            }
            else if (e.Property == LockCameraRotationProperty) {
                TransmitCameraLock();
            }
            else if (e.Property == DebugSkeletonProperty) {
                TransmitDebugSkeleton();
            }
            else if (e.Property == DebugSkeletonBoneNamesProperty) {
                TransmitDebugSkeletonBoneNames();
            }
            else if (e.Property == DisplayCharacterPositionProperty) {
                TransmitDisplayCharacterPosition();
            }
            else if (e.Property == UpdateStateProperty) {
                TransmitUpdateState();
            }
            else if (e.Property == PlaySpeedModifierProperty) {
                TransmitPlaySpeedModifier();
            }
        }
               
        private void OnManualEngineConnectChanged()
        {
            // Killing the process leads to the disconnect and exit handlers, and neither restarts
            // it because manual mode is now on.
            if (ManualEngineConnect && _engineProcess != null) {
                _engineProcess.Kill();
            }            
            else if (!ManualEngineConnect && (_engineProcess == null || !IsConnected)) {
                StartEngineProcess();
            }
        }

        /// <summary>
        /// EventHandler when source list object is altered
        /// </summary>
        private void OnItemsSourcePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Unhook A/C notifications
            if (e.OldValue != null)
            {
                ObservableCollection<EngineViewItem> oldValue =
                    (ObservableCollection<EngineViewItem>)e.OldValue;           
                // Removing the old items before detaching the handler unhooks their events and,
                // when connected, deletes their entities from the engine.
                OnItemsRemoved(oldValue);
                oldValue.CollectionChanged -= OnItemsChanged;                
            }
            // Hook up A/C notifications
            if (e.NewValue != null)
            {
                ObservableCollection<EngineViewItem> newValue =
                    (ObservableCollection<EngineViewItem>)e.NewValue;                
                // Subscribing before OnItemsAdded means later additions to the new collection are
                // also caught.
                newValue.CollectionChanged += OnItemsChanged;

                OnItemsAdded(newValue);
            }
        }

        /// <summary>
        /// EvenHandler when the source collection gets altered
        /// </summary>
        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    OnItemsAdded(e.NewItems);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    OnItemsRemoved(e.OldItems);
                    break;
                // Reset removes items only when the event carries OldItems; otherwise nothing is
                // unhooked or deleted.
                case NotifyCollectionChangedAction.Reset:
                    if (e.OldItems != null) {
                        OnItemsRemoved(e.OldItems);
                    }
                    break;
                // Any other action, such as Replace or Move, throws.
                default:
                    throw new Exception("Not implemented!");
            }
        }

        /// <summary>
        /// Items are enumerated as EngineViewItem, so any other element type throws an
        /// InvalidCastException.
        /// </summary>
        private void OnItemsAdded(System.Collections.IEnumerable items)
        {            
            // hook pinsignal and property changes events
            foreach (EngineViewItem item in items)
            {
                item.PinSignal += OnItemPinSignal;
                foreach (EngineViewItemProperty prop in item.Properties)
                {
                    prop.PropertyChanged += OnItemPropertyChanged;
                }
            }

            // transmit to remote process if connected
            if (_connected) {
                // When not yet connected, creation waits for OnEngineConnect, which sends the
                // whole ItemsSource.
                TransmitCreateEntities(items);
            }                               
        }

        private void OnItemsRemoved(System.Collections.IEnumerable items)
        {            
            foreach (EngineViewItem item in items)
            {
                item.PinSignal -= OnItemPinSignal;
                foreach (EngineViewItemProperty prop in item.Properties)
                {                
                    prop.PropertyChanged -= OnItemPropertyChanged;
                }
            }

            // transmit to remote process if connected
            if (_connected) {
                TransmitDeleteEntities(items);
            }            
        }

        /// <summary>
        /// EventHandler when a property on an engine object is changed
        /// </summary>
        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes made while disconnected are not queued; the full state is sent by
            // TransmitCreateEntities on connect.
            if (!_connected) return;

            if (sender is EngineViewItemProperty) {
                EngineViewItemProperty prop = (EngineViewItemProperty)sender;
                // only transmit the InitValue property
                if (e.PropertyName == "InitValue") {
                    TransmitPropertyChange(prop);
                }
            }
            else {
                // Only EngineViewItemProperty instances are subscribed in OnItemsAdded; any other
                // sender throws.
                throw new ArgumentException("Unexpected property change!");
            }
        }

        /// <summary>
        /// Eventhandler when a input pin gets signaled
        /// </summary>
        public void OnItemPinSignal(EngineViewItem sender, PinSignalEventData e)
        {
            // Pin signals raised while disconnected are dropped.
            if (_connected) {
                RemoteCallManager.Instance.CallNoReturn(_connection, "SignalInputPin",
                    sender.Id, e.Name, e.Parameter);
            }
        }

        private void UpdateItemPropertyRuntimeValue(EntityID eid, string propName, object value)
        {
            // Every item with a matching id is updated, not only the first; ItemsSource must be
            // set when the engine reports a change.
            foreach (EngineViewItem item in ItemsSource) {
                if (item.Id == eid) {
                    // update the runtime value property
                    if (value is float) {
                        // Engine floats are widened to double before being stored as the runtime
                        // value.
                        value = Convert.ToDouble(value);
                    }
                    // First throws InvalidOperationException when the matched item has no property
                    // of that name.
                    EngineViewItemProperty prop = item.Properties.First(p => p.Name == propName);
                    prop.RuntimeValue = value;
                }
            }
        }

        private void OnRendering(object sender, EventArgs e)
        {                        
            // While the front buffer is available, the whole image is marked dirty every frame, so
            // WPF composites the engine's latest frame. AddDirtyRect is valid only between Lock
            // and Unlock.
            if (_d3DImageEx.IsFrontBufferAvailable) {
                _d3DImageEx.Lock();
                _d3DImageEx.AddDirtyRect(new Int32Rect() {
                    X = 0, Y = 0,
                    Height = _d3DImageEx.PixelHeight,
                    Width = _d3DImageEx.PixelWidth
                });
                _d3DImageEx.Unlock();
            }
        }

        private void SetSurface(SurfaceDesc desc)
        {
            if (_d3DImageEx == null) return;

            // The method exists only on the type loaded by reflection, so it is called through
            // reflection with the engine's surface handle and size.
            object result = _d3DImageEx.GetType().GetMethod("SetBackBufferEx")
                .Invoke(_d3DImageEx, new object[] { 1, desc.Handle, desc.Width, desc.Height });

            // A false result is treated like a zero handle, so a rejected surface also stops
            // rendering.
            if (!(bool)result) desc.Handle = 0;

            if (desc.Handle != 0) {
                if (!_validBackbuffer) {
                    CompositionTarget.Rendering += OnRendering;
                }
                _validBackbuffer = true;

                // The Image is sized to the surface in pixels so the frame is shown unscaled.
                Image.Width = desc.Width;
                Image.Height = desc.Height;

            }
            else {
                // A zero handle, meaning the engine has no surface or it was rejected, unhooks
                // per-frame rendering once.
                if (_validBackbuffer) {                    
                    CompositionTarget.Rendering -= OnRendering;
                    _validBackbuffer = false;
                }
            }
        }

        /// <summary>
        /// Called by the engine through RemoteCallManager on the UI thread, as registered with
        /// CallThreadPolicy.MainThread.
        /// </summary>
        private void OnSurfaceDescChanged(long handle, uint width, uint height)
        {
            SurfaceDesc desc = new SurfaceDesc() { Handle = handle, Width = width, Height = height };
            SetSurface(desc);
        }

        /// <summary>
        /// Also called on the UI thread by the engine; it forwards to
        /// UpdateItemPropertyRuntimeValue.
        /// </summary>
        private void OnEntityPropertyChanged(EntityID eid, string propName, object value)
        {
            UpdateItemPropertyRuntimeValue(eid, propName, value);
        }

        private void CreateRemoteCallSite()
        {                        
            // register incoming remote functions
            RemoteCallManager.Instance.RegisterFunction("SurfaceDescChanged",
                new GenericDelegates.VoidFunc<Int64, UInt32, UInt32>(OnSurfaceDescChanged), "",
                RemoteCallManager.CallThreadPolicy.MainThread);

            RemoteCallManager.Instance.RegisterFunction("EntityPropertyChanged",
                new GenericDelegates.VoidFunc<EntityID, string, object>(OnEntityPropertyChanged), "",
                RemoteCallManager.CallThreadPolicy.MainThread);

            // create socket as server to which the child process connects
            Socket listenSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try {
                // Scans upward from 42000, skipping ports that appear in active TCP connections or
                // listeners. If 42000 and 42001 are taken, 42002 is bound.
                _port = 42000;
                TcpConnectionInformation[] connections = IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections();
                IPEndPoint[] listeners = IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners();
                // look for ports already used and increment port number if so
                while (connections.FirstOrDefault(i => i.LocalEndPoint.Port == _port) != null
                       || listeners.Any(l => l.Port == _port)) {
                    _port++;
                }
                // Binding to loopback only, with a backlog of 1, accepts one engine connection at
                // a time from this machine.
                listenSocket.Bind(new IPEndPoint(IPAddress.Loopback, _port));
                listenSocket.Listen(1);
            }
            catch (Exception e) {
                // A port taken between the scan and the bind also ends up here and is rethrown.
                throw new ApplicationException("Could not bind a socket?", e);
            }

            // Runs on the connection's thread and marshals to the UI thread; the _connected test
            // there makes OnEngineDisconnect run once per connection.
            GenericDelegates.VoidFunc ondisconnect = delegate () {
                // invoke GUI event on main thread
                Dispatcher.Invoke(delegate () {
                    // when the process stopped unintended for what reason whatever
                    // handle the dead connection
                    if (_connected) {
                        OnEngineDisconnect();
                    }
                });
            };

            // backgound thread to wait for incoming connection
            GenericDelegates.VoidFunc connectionFunc = delegate()
            {
                try {
                    while (!_shutdown) {
                        // Each loop pass waits in Accept for one engine connection and replaces
                        // _connection with it.
                        ServerConnection serverConnection = new ServerConnection(listenSocket);
                        _connection = serverConnection.Accept();
                        _connection.Disconnected += ondisconnect;
                                                                
                        // register outgoing remote function sites
                        try {
                            // The engine must register its "Engine" site within 30 seconds;
                            // otherwise the connection is dropped and the loop goes back to
                            // Accept.
                            RemoteCallManager.Instance.RegisterIncomingRemoteSite(_connection, "Engine",
                                new TimeSpan(0, 0, 30));
                        }
                        catch (RemoteCallException) {
                            _connection.Disconnect();
                            continue;
                        }                         

                        // invoke GUI event on main thread
                        Dispatcher.Invoke(delegate()
                        {                        
                            // Dispatcher.Invoke blocks this thread until the UI thread has sent
                            // the full initial state.
                            OnEngineConnect();
                        });

                        // wait until death
                        while (_connection.Connected && !_shutdown) {
                            Thread.Sleep(100);
                        }

                        _connection.Disconnected -= ondisconnect;
                    }
                }
                catch(Exception e) {
                    // Wraps any failure in the loop; the loop then ends and no further engine
                    // connections are accepted.
                    throw new ApplicationException("Exception thrown on the engine connection", e);
                }


            };

            // Runs the accept loop on a thread-pool thread so the constructor returns immediately.
            connectionFunc.BeginInvoke(null, null);
        }

        private void StartEngineProcess()
        {
            // The engine executable is expected beside the running executable and is started with
            // that folder as its working directory.
            string applicationRoot = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);

            ProcessStartInfo startInfo = new ProcessStartInfo(applicationRoot + @"\engine_lite.exe",
                                                              "-ao CON_PORT " + _port);
            startInfo.WorkingDirectory = applicationRoot;

            try {
                _engineProcess = Process.Start(startInfo);
                _engineProcess.Exited += OnEngineProcessExit;
                // Exited is raised only when EnableRaisingEvents is true; the handler is attached
                // first.
                _engineProcess.EnableRaisingEvents = true;
            }
            catch (Exception e) {
                _engineProcess = null;
                // A failed launch turns on manual mode, which stops OnLoaded and
                // OnEngineDisconnect from retrying. _engineProcess is already null, so the
                // property change starts and kills nothing.
                _logService.LogException("Could not start engine process! Disabling auto connect", e, false);
                ManualEngineConnect = true;
            }
        }

        private void OnEngineProcessExit(object sender, EventArgs e)
        {
            // Exited is raised on a worker thread, so the handler re-posts itself to the UI thread
            // before touching shared state.
            if (!Dispatcher.CheckAccess()) {
                Dispatcher.BeginInvoke(new EventHandler(OnEngineProcessExit), sender, e);
                return;
            }
            // If the connection is still up, the restart is left to OnEngineDisconnect, which
            // needs _engineProcess.
            if (sender != _engineProcess || _connected) return;
            // An exit from an older process does not match _engineProcess and was ignored above,
            // so only the current process is cleared here.
            _engineProcess.Exited -= OnEngineProcessExit;
            _engineProcess = null;

            if (!ManualEngineConnect) {
                StartEngineProcess();
            }
        }

        private void OnEngineConnect()
        {
            // Set before sending, so events raised during the sends see the view as connected.
            _connected = true;

            // transmit state to new remote object            
            TransmitUpdateState();
            // The order below sends all settings and the camera before any entities are created.
            TransmitPlaySpeedModifier();
            TransmitViewportSize();
            TransmitViewportSettings();
            TransmitCameraProjection();
            TransmitCameraTransform();
            TransmitCameraLock();
            TransmitDebugSkeleton();
            TransmitDebugSkeletonBoneNames();
            TransmitDisplayCharacterPosition();

            // create already exisiting items
            if (ItemsSource != null) {
                // Entities created before the connection are sent now, with their current
                // InitValue and RuntimeValue.
                TransmitCreateEntities(ItemsSource);
            }            
        }

        private void OnEngineDisconnect()
        {
            // Clears the flag first so the transmit paths stop sending while the engine is gone.
            _connected = false;

            // clear the surface
            SetSurface(new SurfaceDesc());

            // restart the engine process
            if (_engineProcess != null && !ManualEngineConnect) {
                StartEngineProcess();
            }
        }

        private void TransmitViewportSize()
        {
            // A zero width or height, as before layout, is not sent. The size is truncated to
            // whole pixels by the UInt32 cast.
            if (ActualWidth != 0 && ActualHeight != 0 && _connection.Connected) {
                
                RemoteCallManager.Instance.CallNoReturn(_connection, "SetSurfaceSize",
                    (UInt32)ActualWidth, (UInt32)ActualHeight);
            }
        }

        private void TransmitCameraTransform()
        {
            if (_connection == null || !_connection.Connected) return;
            
            // Converts the WPF matrix to the engine's Matrix43 form before sending.
            Matrix43 transform = Matrix43.FromMatrix3D(_cameraTransform);

            RemoteCallManager.Instance.CallNoReturn(_connection, "SetCameraTransform", transform);            
        }

        private void TransmitViewportSettings()
        {
            if (_connection == null || !_connection.Connected) return;

            // Fixed engine settings applied on every connect: animation debug drawing on,
            // on-screen stats and FPS off.
            RemoteCallManager.Instance.CallNoReturn(_connection, "ExecuteConfigCommand", 
                "debugchannel_drawanimation", "1");
            RemoteCallManager.Instance.CallNoReturn(_connection, "ExecuteConfigCommand",
                "render_showstatsonscreen", "0");
            RemoteCallManager.Instance.CallNoReturn(_connection, "ExecuteConfigCommand",
                "render_showfps", "0");
        }

        private void TransmitCameraProjection()
        {
            if (_connection == null || !_connection.Connected) return;

            RemoteCallManager.Instance.CallNoReturn(_connection, "SetCameraProjection", OrthographicProjection);
        }

        private void TransmitCameraLock()
        {
            if (_connection == null || !_connection.Connected) return;

            RemoteCallManager.Instance.CallNoReturn(_connection, "SetCameraLock", LockCameraToEntity,
                LockCameraTranslation, LockCameraRotation);
        }

        private void TransmitDebugSkeleton()
        {
            if (_connection == null || !_connection.Connected) return;

            RemoteCallManager.Instance.CallNoReturn(_connection, "ExecuteConfigCommand",
                "DebugSkeleton", DebugSkeleton ? "1" : "0");
            RemoteCallManager.Instance.CallNoReturn(_connection, "ExecuteConfigCommand",
                "DebugSkeletonTripods", DebugSkeleton ? "1" : "0");
        }

        private void TransmitDebugSkeletonBoneNames()
        {
            if (_connection == null || !_connection.Connected) return;

            RemoteCallManager.Instance.CallNoReturn(_connection, "ExecuteConfigCommand",
                "DisplaySkeletonBoneNames", DebugSkeletonBoneNames ? "1" : "0");
                
        }

        private void TransmitDisplayCharacterPosition()
        {
            if (_connection == null || !_connection.Connected) return;

            RemoteCallManager.Instance.CallNoReturn(_connection, "SetDisplayCharacterPosition", DisplayCharacterPosition);
        }

        private void TransmitUpdateState()
        {
            if (_connection == null || !_connection.Connected) return;

            RemoteCallManager.Instance.CallNoReturn(_connection, "SetUpdateState", UpdateState);
        }

        private void TransmitPlaySpeedModifier()
        {
            if (_connection == null || !_connection.Connected) return;

            // Narrowed to float for the engine; values outside float range become infinity.
            RemoteCallManager.Instance.CallNoReturn(_connection, "SetPlaySpeedModifier", (float)PlaySpeedModifier);
        }

        /// <summary>
        /// Expects a connected _connection; callers check _connected first.
        /// </summary>
        private void TransmitCreateEntities(System.Collections.IEnumerable items)
        {            
            foreach (EngineViewItem item in items) {
                TransmitCreateEntity(item);
            }
        }
        
        private void TransmitDeleteEntities(System.Collections.IEnumerable items)
        {            
            foreach (EngineViewItem item in items) {
                TransmitDeleteEntity(item);
            }
        }

        private void TransmitCreateEntity(EngineViewItem item)
        {
            // prepare the property dictionary to transmit
            Dictionary<string, ManagedPropertyDesc> properties =
                new Dictionary<string, ManagedPropertyDesc>();

            // Each property becomes one entry keyed by name; with duplicate names, the last one
            // wins.
            foreach (EngineViewItemProperty prop in item.Properties) {
                ManagedPropertyDesc desc = new ManagedPropertyDesc();
                desc.InitValue = prop.InitValue;
                desc.RuntimeValue = prop.RuntimeValue;
                // Whether the engine should report runtime changes back comes from the property's
                // IsRuntimeObserved flag.
                desc.NofityChange = prop.IsRuntimeObserved;

                properties[prop.Name] = desc;
            }

            RemoteCallManager.Instance.CallNoReturn(_connection, "CreateEntity", item.Id,
                item.Name, item.TypeId, properties);
        }

        private void TransmitDeleteEntity(EngineViewItem item)
        {
            // Only the id is sent; the entity's properties are not needed for deletion.
            RemoteCallManager.Instance.CallNoReturn(_connection, "DeleteEntity", item.Id);
        }

        private void TransmitPropertyChange(EngineViewItemProperty prop)
        {
            // Uses the same dictionary shape as CreateEntity, holding a single entry for the
            // changed property.
            Dictionary<string, ManagedPropertyDesc> properties =
                new Dictionary<string, ManagedPropertyDesc>();

            ManagedPropertyDesc desc = new ManagedPropertyDesc();
            desc.InitValue = prop.InitValue;
            desc.RuntimeValue = prop.RuntimeValue;
            desc.NofityChange = prop.IsRuntimeObserved;

            properties[prop.Name] = desc;

            // The entity is addressed through the property's Owner, so the property must belong to
            // an item.
            RemoteCallManager.Instance.CallNoReturn(_connection, "SetEntityProperties",
                prop.Owner.Id, properties);
        }
    }
}
