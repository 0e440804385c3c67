/*
 * Keeps a list of SceneIssueViewModel wrappers in step with a SceneIssues collection. It fills the
 * list from the current issues when constructed and then follows the source's change events.
 * Dispose must be called to detach that handler. Every change event also raises a change
 * notification for Count.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.Collections;
using RENNOTIX.Tools.Editor.Model.Issues;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.WPF.UIUtility;

namespace RENNOTIX.Apps.Editor.View.SceneIssues
{
   public class SceneIssuesViewModel : INotifyPropertyChanged, IDisposable
   {
      /// <summary>
      /// Removals of at least this many issues ask RemoveWhere for its reset mode instead of
      /// item-by-item removal.
      /// </summary>
      private const int DEFAULT_OBSERVABLE_RESET_THRESHOLD = 1000;

      private readonly int observableResetThreshold;
      private readonly RENNOTIX.Tools.Editor.Model.Issues.SceneIssues sceneIssues;
      private readonly ObservableCollectionViewList<SceneIssueViewModel> issueViewModels = new ObservableCollectionViewList<SceneIssueViewModel>();

      public SceneIssuesViewModel( RENNOTIX.Tools.Editor.Model.Issues.SceneIssues issues, int observableResetThreshold_ = DEFAULT_OBSERVABLE_RESET_THRESHOLD )
      {
         observableResetThreshold = observableResetThreshold_;
         sceneIssues = issues;
         // Only SceneIssue items are wrapped; the view model fills the list first and then
         // subscribes.
         issueViewModels.AddRange( sceneIssues.Issues.OfType<SceneIssue>().Select( i => new SceneIssueViewModel( i ) ) );
         sceneIssues.Issues.CollectionChanged += IssuesOnCollectionChanged;
      }

      #region INotifyPropertyChanged implementation

      public event PropertyChangedEventHandler PropertyChanged;

      [SuppressMessage( "ReSharper", "ExplicitCallerInfoArgument" )]
      protected virtual void OnPropertyChanged( [CallerMemberName] string propertyName = null )
      {
         var handler = PropertyChanged;
         if ( handler != null )
         {
            handler( this, new PropertyChangedEventArgs( propertyName ) );
         }
      }

      #endregion

      public ICollection<SceneIssueViewModel> SceneIssueViewModels
      {
         get { return issueViewModels; }
      }

      public int Count
      {
         get { return issueViewModels.Count; }
      }

      public void Dispose()
      {
         sceneIssues.Issues.CollectionChanged -= IssuesOnCollectionChanged;
      }

      private void IssuesOnCollectionChanged( object sender, NotifyCollectionChangedEventArgs args )
      {
         switch ( args.Action )
         {
            case NotifyCollectionChangedAction.Add:
               // New issues are added at the end of the list, not at the source's index.
               issueViewModels.AddRange( args.NewItems.OfType<SceneIssue>().Select( i => new SceneIssueViewModel( i ) ) );
               break;
            case NotifyCollectionChangedAction.Remove:
               var oldItems = args.OldItems.OfType<SceneIssue>().ToHashSet();
               ObservableRemoveWhere( oldItems );
               break;
            case NotifyCollectionChangedAction.Reset:
               // Reset empties the wrappers without reading sceneIssues.Issues again.
               issueViewModels.Clear();
               // Move matches no case and changes nothing, but Count is still notified below.
               break;
            case NotifyCollectionChangedAction.Replace:
               // Replace is handled as a removal of the old items followed by an append of the new
               // ones.
               var removed = args.OldItems.OfType<SceneIssue>().ToHashSet();
               ObservableRemoveWhere( removed );
               issueViewModels.AddRange( args.NewItems.OfType<SceneIssue>().Select( i => new SceneIssueViewModel( i ) ) );
               break;
         }

         OnPropertyChanged( nameof( Count ) );
      }

      private void ObservableRemoveWhere(HashSet<SceneIssue> oldItems)
      {
         // With the default threshold, removing 1500 issues sets useReset to true and removing 999
         // sets it to false.
         var useReset = oldItems.Count >= observableResetThreshold;
         // Matching is by the wrapped SceneIssue, so every wrapper whose issue is in the removed
         // set goes.
         issueViewModels.RemoveWhere( ivm => oldItems.Contains( ivm.SceneIssue ), useReset );
      }
   }
}
