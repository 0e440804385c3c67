/*
 * Tests a collection wrapper that exposes only the items passing a predicate and raises
 * CollectionChanged for that filtered view. The wrapper filters on IsEnabled and is told which
 * property name should trigger re-evaluation. The static fields are rebuilt in Setup before each
 * test and nulled in TearDown, so neither items nor handlers carry over between tests. Outside
 * Mono, Setup also attaches the WPF default view, so the wrapper runs with a CollectionView bound
 * to it. Each test subscribes a handler that keeps only the latest event args, then checks the
 * action and the item lists after each operation.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Data;

using NUnit.Framework;

namespace RENNOTIX.Tools.G2Utility.Collections
{
  [TestFixture]
  public static class LiveFilteringObservableCollectionWrapperTests
  {
    #region Utility class

    /// <summary>
    /// Minimal item whose IsEnabled notifications let ElementChangedTests move items into and out
    /// of the filtered view.
    /// </summary>
    private class TestObject : INotifyPropertyChanged
    {
      #region Constants
      
      /// <summary>
      /// Passed to the wrapper as the property the filter depends on; it must match the name the
      /// IsEnabled setter raises.
      /// </summary>
      public const string IS_ENABLED_PROPERTY_NAME = "IsEnabled";

      #endregion
      
      #region Value properties

      public bool IsEnabled
      {
        get
        {
          return this.isEnabled;
        }
        set
        {
          // Only a real change raises PropertyChanged; assigning the current value is silent.
          if (this.isEnabled != value)
          {
            this.isEnabled = value;
            RaisePropertyChanged(IS_ENABLED_PROPERTY_NAME);
          }
        }
      }

      #endregion
      
      #region INotifyPropertyChanged implementation

      public event PropertyChangedEventHandler PropertyChanged;

      #endregion
      
      #region Utility methods

      private void RaisePropertyChanged([CallerMemberName] string propertyName = null)
      {
        // The handler is copied to a local so that an unsubscribe between the null check and the
        // call cannot leave a null delegate to invoke.
        PropertyChangedEventHandler handler = PropertyChanged;
        if (handler != null)
        {
          handler(this, new PropertyChangedEventArgs(propertyName));
        }
      }

      #endregion
      
      #region Backing fields

      private bool isEnabled;

      #endregion
    }

    #endregion

    #region Fields

    private static LiveFilteringObservableCollectionWrapper<TestObject> collection;
    private static ICollectionView defaultView;
    private static NotifyCollectionChangedEventArgs resultingArgs;
    private static TestObject[] testElements;

    #endregion

    #region Setup and teardown

    [SetUp]
    public static void Setup()
    {
      // Keeps enabled items only; the array names the property whose change makes the wrapper
      // re-check an item.
      collection = new LiveFilteringObservableCollectionWrapper<TestObject>(x => x.IsEnabled, new[] { TestObject.IS_ENABLED_PROPERTY_NAME });
      // WPF (PresentationFramework) is not there under Mono, so no default view is attached.
      if (Type.GetType("Mono.Runtime") == null)
        AttachDefaultView();
      // Starts as a non-null Reset value, so reading it before any event has fired does not hit
      // null.
      resultingArgs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);

      // Element 0 fails the filter and elements 1 and 2 pass, which is the split every test below
      // relies on.
      testElements = new TestObject[]
      {
        new TestObject() { IsEnabled = false },
        new TestObject() { IsEnabled = true },
        new TestObject() { IsEnabled = true },
      };
    }

    /// <summary>
    /// NoInlining keeps the CollectionViewSource reference in its own method, so under Mono, where
    /// the Mono.Runtime check skips the call, the JIT does not have to resolve the WPF type when
    /// compiling Setup.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void AttachDefaultView()
    {
      defaultView = CollectionViewSource.GetDefaultView(collection);
    }

    [TearDown]
    public static void TearDown()
    {
      collection = null;
      defaultView = null;
      resultingArgs = null;
      testElements = null;
    }

    #endregion

    #region Test methods

    [Test]
    public static void CollectionChangedTests()
    {
      // Keeps only the most recent event, so each block of asserts sees the args from the call
      // just before it.
      collection.CollectionChanged += (s, args) => resultingArgs = args;

      // Three items are added in one call, but a single Add event is expected listing only the two
      // that pass the filter.
      collection.AddRange(testElements);

      Assert.That(resultingArgs.Action, Is.EqualTo(NotifyCollectionChangedAction.Add));
      Assert.That(resultingArgs.NewItems.Count, Is.EqualTo(2));
      Assert.That(resultingArgs.NewItems, Has.Member(testElements[1]));
      Assert.That(resultingArgs.NewItems, Has.Member(testElements[2]));
      Assert.That(resultingArgs.NewItems, Has.No.Member(testElements[0]));

      // Removing a hidden item (0) together with a visible one (2) should report only item 2.
      collection.RemoveRange(new[] { testElements[0], testElements[2] });

      Assert.That(resultingArgs.Action, Is.EqualTo(NotifyCollectionChangedAction.Remove));
      Assert.That(resultingArgs.OldItems.Count, Is.EqualTo(1));
      Assert.That(resultingArgs.OldItems, Has.Member(testElements[2]));
      Assert.That(resultingArgs.OldItems, Has.No.Member(testElements[0]));
      Assert.That(resultingArgs.OldItems, Has.No.Member(testElements[0]));

      collection.Add(testElements[2]);

      Assert.That(resultingArgs.Action, Is.EqualTo(NotifyCollectionChangedAction.Add));
      Assert.That(resultingArgs.NewItems.Count, Is.EqualTo(1));
      Assert.That(resultingArgs.NewItems, Has.Member(testElements[2]));

      collection.Remove(testElements[2]);

      Assert.That(resultingArgs.Action, Is.EqualTo(NotifyCollectionChangedAction.Remove));
      Assert.That(resultingArgs.OldItems.Count, Is.EqualTo(1));
      Assert.That(resultingArgs.OldItems, Has.Member(testElements[2]));

      // Cleared so the next assert can tell whether any event was raised at all.
      resultingArgs = null;

      // Adding an item that fails the filter must raise nothing.
      collection.Add(testElements[0]);

      Assert.That(resultingArgs, Is.Null);
      
      resultingArgs = null;

      // Clear is expected to report one Reset rather than per-item removals.
      collection.Clear();

      Assert.That(resultingArgs, Is.Not.Null);
      Assert.That(resultingArgs.Action, Is.EqualTo(NotifyCollectionChangedAction.Reset));
    }

    [Test]
    public static void ElementChangedTests()
    {
      resultingArgs = null;
      
      // The handler is attached after AddRange, so the initial Add event is not captured.
      collection.AddRange(testElements);
      collection.CollectionChanged += (s, args) => resultingArgs = args;

      // Item 0 is already false, so nothing changes; setting it to true next must surface as an
      // Add of that item.
      testElements[0].IsEnabled = false;

      Assert.That(resultingArgs, Is.Null);

      testElements[0].IsEnabled = true;

      Assert.That(resultingArgs, Is.Not.Null);
      Assert.That(resultingArgs.Action, Is.EqualTo(NotifyCollectionChangedAction.Add));
      Assert.That(resultingArgs.NewItems.Count, Is.EqualTo(1));
      Assert.That(resultingArgs.NewItems, Has.Member(testElements[0]));

      resultingArgs = null;

      // Item 1 is already true, so nothing is raised; setting it to false next must report a
      // Remove of that item.
      testElements[1].IsEnabled = true;

      Assert.That(resultingArgs, Is.Null);

      testElements[1].IsEnabled = false;

      Assert.That(resultingArgs, Is.Not.Null);
      Assert.That(resultingArgs.Action, Is.EqualTo(NotifyCollectionChangedAction.Remove));
      Assert.That(resultingArgs.OldItems.Count, Is.EqualTo(1));
      Assert.That(resultingArgs.OldItems, Has.Member(testElements[1]));
    }

    [Test]
    public static void FilterChangedTests()
    {
      collection.AddRange(testElements);
      collection.CollectionChanged += (s, args) => resultingArgs = args;

      // Replacing the filter with its inverse is expected to raise one Reset, after which
      // enumeration yields only item 0, the single disabled element.
      collection.ChangeFilter(x => !x.IsEnabled, new[] { TestObject.IS_ENABLED_PROPERTY_NAME });

      Assert.That(resultingArgs, Is.Not.Null);
      Assert.That(resultingArgs.Action, Is.EqualTo(NotifyCollectionChangedAction.Reset));
      CollectionAssert.AreEqual(collection, new[] { testElements[0] });
    }

    #endregion
  }
}
