/*
 * Tests for SynchronizedObservableCollection, which turns a source of Model items into filtered
 * ViewModel items through a mapper. Each test runs after a synchronization context is installed.
 * One test stresses repeated source assignment and filter refreshes. The other checks that a
 * forced synchronous refresh, issued while asynchronous filtering is still blocked, still lets
 * every item arrive on a message-pumped thread. The nested Model, ViewModel and mapper are the
 * minimal types that feed the collection.
 */
using System.Collections.ObjectModel;
using System.Threading;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.WPF.UIUtility;
using NUnit.Framework;

namespace RENNOTIX.Tools.WPF.UIUtility.Tests
{
    static class SynchronizedObservableCollectionTests
    {

        [SetUp]
        public static void TestSetUp()
        {
            // Gives each test a current context for the collection to capture; the second test
            // replaces it with a Windows Forms one.
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
        }
        [Test]
        public static void StressCollection()
        {
            ObservableCollection<Model> models = new ObservableCollection<Model>();
            for (int i = 0; i < 800; i++)
            {
                models.Add(new Model() {Name = string.Format("A Model {0}", i)});
            }

            // Every generated name contains "Model" and so contains "el", which means all 800
            // models pass the filter.
            var collectionGroup = new SynchronizedObservableCollection<ObservableCollection<Model>, Model, ViewModel >(new ViewModelMapper(), new FilterSetup<Model, ViewModel>() { ModelFilter = model=> model.Name.Contains("el")});
            // There is no assertion, so this test fails only if the collection throws during the
            // repeated reassign-and-refresh cycles.
            for (int i = 0; i < 100000; i++)
            {

                collectionGroup.Source = models;
                collectionGroup.RefreshFilters();
                collectionGroup.RefreshFilters();
                collectionGroup.RefreshFilters();

            }

        }


        [Test, Timeout(60000)]
        public static void BlockingRefreshBehindPendingAsynchronousWorkDoesNotHangTheGuiThread()
        {
            // A GUI thread: results of asynchronous work are applied only when it pumps messages.
            SynchronizationContext.SetSynchronizationContext(new System.Windows.Forms.WindowsFormsSynchronizationContext());
            ObservableCollection<Model> models = new ObservableCollection<Model>();
            for (int i = 0; i < 400; i++)
            {
                models.Add(new Model() {Name = string.Format("A Model {0}", i)});
            }
            var filtering = new ManualResetEventSlim();
            // Each filter call blocks until the event is set or 5 s pass; Wait returns true once
            // set, so released models all pass.
            var collectionGroup = new SynchronizedObservableCollection<ObservableCollection<Model>, Model, ViewModel >(new ViewModelMapper(), new FilterSetup<Model, ViewModel>() { ModelFilter = model => filtering.Wait(5000)});
            collectionGroup.IsAsynchronousProcessingEnabled = true;

            // 400 models are filtered asynchronously; the blocking refresh comes while that is still running.
            collectionGroup.Source = models;
            // Releases the filter from a thread-pool thread, because the GUI thread is busy inside
            // the refresh below.
            System.Threading.Tasks.Task.Delay(200).ContinueWith(_ => filtering.Set());
            collectionGroup.RefreshFilters(RefreshHint.MODEL_FILTER_CHANGED, RefreshMode.FORCE_SYNCHRONOUS);

            // Pumps messages up to 250 times, 20 ms apart (about 5 s), so results posted to the
            // Windows Forms context get applied; it stops early once all 400 are present.
            for (int i = 0; i < 250 && collectionGroup.Count != 400; i++)
            {
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.AreEqual(400, collectionGroup.Count);
        }

        class Model
        {
            public string Name { get; set; }
        }

        class ViewModel : ViewModelBase<ViewModel>
        {
            public ViewModel(Model model)
            {
                Model = model;
                Hash = model.GetHashCode();
            }

            public Model Model { get; set; }
            public int Hash { get; set; }

        }

        class ViewModelMapper : RENNOTIX.Tools.WPF.UIUtility.ViewModelMapper<Model, ViewModel>
        {
            public override Result<ViewModel> TryGetViewModel(Model model)
            {
                // Always succeeds; the ViewModel is returned through an implicit conversion to
                // Result<ViewModel>.
                return new ViewModel(model);
            }
        }
    }

}
