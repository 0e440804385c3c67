/*
 * A single shared WeakEventManager for INotifyPropertyChanged.PropertyChanged. The static
 * AddHandler and RemoveHandler register listeners per source without the source holding strong
 * references to them. The manager subscribes its own delegate to each source, and that delegate
 * forwards events to the base class's non-public DeliverEvent.
 */
using System;
using System.Reflection;
using System.Windows;
using System.ComponentModel;
using System.Reflection.Emit;


namespace RENNOTIX.Tools.G2Utility
{
  /// <summary>
  /// Weak event manager specifically for property change handlers. Better performance
  /// than the standard event handler since it does not invoke delegate.DynamicInvoke.
  /// 
  /// Usage:
  ///   WeakPropertyHandler.AddHandler(widget, MyEventHandler);
  /// </summary>
  public class WeakPropertyHandler : WeakEventManager
  {
    private readonly Delegate _handler;
    private readonly EventInfo _eventInfo;

    /// <summary>
    /// Order matters here: the constructor reads DeliverEventMethodInfo, so the method info must be
    /// looked up before Instance is created.
    /// </summary>
    static WeakPropertyHandler()
    {
      s_DeliverEventMethodInfo = typeof (WeakEventManager).GetMethod("DeliverEvent", BindingFlags.Instance | BindingFlags.NonPublic);
      Instance = new WeakPropertyHandler();
    }

    public static void AddHandler(INotifyPropertyChanged source, EventHandler<PropertyChangedEventArgs> handler)
    {
      Instance.ProtectedAddHandler(source, handler);
    }

    public static void RemoveHandler(INotifyPropertyChanged source, EventHandler<PropertyChangedEventArgs> handler)
    {
      Instance.ProtectedRemoveHandler(source, handler);
    }

    public static void CleanUp()
    {
      Instance.ScheduleCleanup();
    }

    private WeakPropertyHandler()
    {
      _eventInfo = typeof (INotifyPropertyChanged).GetEvent("PropertyChanged");
      if (_eventInfo == null)
        throw new ArgumentException("Event PropertyChanged not found in INotifyPropertyChanged");
      // Binds DeliverEvent to this manager as the event's handler type. Its object and EventArgs
      // parameters accept the sender and the PropertyChangedEventArgs.
      _handler = Delegate.CreateDelegate(_eventInfo.EventHandlerType, this, DeliverEventMethodInfo);
    }

    protected override ListenerList NewListenerList()
    {
      return new ListenerList<PropertyChangedEventArgs>();
    }

    /// <summary>
    /// WeakEventManager calls this when a source gets its first listener. The same _handler
    /// instance is added to every source, which lets StopListening remove it again.
    /// </summary>
    protected override void StartListening(object source)
    {
      _eventInfo.AddEventHandler(source, _handler);
    }

    protected override void StopListening(object source)
    {
      _eventInfo.RemoveEventHandler(source, _handler);
    }

    protected static WeakPropertyHandler Instance { get; set; }

    protected static MethodInfo DeliverEventMethodInfo
    {
      [System.Runtime.TargetedPatchingOptOut("Performance critical to inline this type of method across NGen image boundaries")]
      get { return s_DeliverEventMethodInfo; }
    }

    private static readonly MethodInfo s_DeliverEventMethodInfo;
  }
}
