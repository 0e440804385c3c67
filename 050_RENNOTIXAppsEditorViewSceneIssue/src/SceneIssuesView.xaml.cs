/*
 * Shows the scene's issues in a data grid, with severity filters, a text search, a soft-constraint
 * toggle and a right-click menu that applies fixers to the selected issues. Requests to verify
 * entities are gathered into one set, and one delayed call to DelayedVerify then verifies them.
 * That delayed update exists only between Show and Hide. Column order, header, sort direction and
 * width are saved to user settings and restored under numbered keys. The context menu is rebuilt
 * each time it opens, and each item carries the fixer and its issues for the click handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.Tools.Editor.Model.Issues;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Misc;
using RENNOTIX.Tools.WPF.UIUtility;
using RENNOTIX.Editor.Services;

namespace RENNOTIX.Apps.Editor.View.SceneIssues
{
   /// <summary>
   /// Interaction logic for SceneIssuesView.xaml
   /// </summary>
   public partial class SceneIssuesView : IssuesViewBase
   {
      /// <summary>
      /// Created in Show with DelayedVerify as its callback and a 100 ms span, and disposed and set
      /// to null in Hide.
      /// </summary>
      private DelayedUpdate updateCollation;

      // Stores the entities that need to be updated on the next delayed verification
      private ISet<Entity> entitiesToUpdate = new HashSet<Entity>();

      public SceneIssuesView()
      {
         InitializeComponent();
      }

      public override void Show()
      {
         // A new instance is made on every Show, because Hide disposes the old one.
         updateCollation = new DelayedUpdate( DelayedVerify, TimeSpan.FromMilliseconds( 100 ) );
         base.Show();
      }

      public override void Hide()
      {
         base.Hide();

         if ( updateCollation != null )
         {
            updateCollation.Dispose();
            updateCollation = null;
         }
      }

      protected override void OnLoaded( object sender, RoutedEventArgs routedEventArgs )
      {
         base.OnLoaded( sender, routedEventArgs );

         FilterErrorIcon.Source = SeverityIconConverter.ErrorIconSource;
         FilterWarningIcon.Source = SeverityIconConverter.WarningIconSource;
         FilterInfoIcon.Source = SeverityIconConverter.InfoIconSource;
         // The checkbox starts from the static ConstraintResult flag, so it matches whatever
         // ConstraintsChanged last set there.
         Constraints.IsChecked = !ConstraintResult.DisableSoftConstraints;

         // Overwrite default context menu handler with custom one allowing menu items to be added and removed dynamically
         SceneIssuesDataGrid.ContextMenuOpening += SceneIssuesDataGridOnContextMenuOpening;
      }

      public override void LoadSettings( string prefix, IUserSettings settings )
      {
         int numColumns;
         // With no stored column count, nothing was saved before, so the grid keeps its XAML
         // layout.
         if ( !settings.TryGetSetting( prefix + "NumColumns", out numColumns ) )
         {
            return;
         }

         // Extra saved columns are ignored: a count of 5 read against a grid of 4 columns restores
         // only columns 0 to 3.
         numColumns = Math.Min( numColumns, SceneIssuesDataGrid.Columns.Count );
         for ( int i = 0; i < numColumns; i++ )
         {
            DataGridColumn column = SceneIssuesDataGrid.Columns[ i ];
            // Keys look like "<prefix>Column<i><field>", so with prefix "Issues" the first
            // column's index is stored as "IssuesColumn0DisplayIndex", the same scheme
            // SaveSettings writes.
            string columnSettingPrefix = string.Format( "{0}Column{1}", prefix, i );

            int displayIndex;
            // A missing or negative display index skips the whole column, so its header, sort and
            // width are not restored either.
            if ( !settings.TryGetSetting( columnSettingPrefix + "DisplayIndex", out displayIndex )
                 || displayIndex < 0 )
            {
               continue;
            }
            column.DisplayIndex = displayIndex;

            settings.TryGetSetting<string>( columnSettingPrefix + "Header", s => column.Header = s );

            column.SortDirection = settings.TryGetNullableSetting<ListSortDirection>( columnSettingPrefix + "SortDirection" );

            settings.TryGetSettingJson<DataGridLength>( columnSettingPrefix + "Width", s => column.Width = s );
         }
      }

      public override void SaveSettings( string prefix, IUserSettings settings )
      {
         if ( SceneIssuesDataGrid.Columns.Any( c => c.DisplayIndex < 0 ) )
         {
            // Partially saved settings might cause an exception when reloaded
            // Better to throw away partial settings and do a full save when possible
            return;
         }

         // The count is stored first, and LoadSettings reads it back to bound its column loop.
         settings.SetUserSetting( prefix + "NumColumns", SceneIssuesDataGrid.Columns.Count );
         int i = 0;
         foreach ( DataGridColumn column in SceneIssuesDataGrid.Columns )
         {
            string columnSettingPrefix = string.Format( "{0}Column{1}", prefix, i );
            settings.SetUserSetting( columnSettingPrefix + "Header", column.Header );
            settings.SetUserSetting( columnSettingPrefix + "DisplayIndex", column.DisplayIndex );
            settings.SetUserSettingNullable( columnSettingPrefix + "SortDirection", column.SortDirection );
            settings.SetUserSettingJson( columnSettingPrefix + "Width", column.Width );
            ++i;
         }
      }

      protected override bool ShowErrors
      {
         get { return ShowErrorsCheckbox.IsChecked.Value; }
      }

      protected override bool ShowWarnings
      {
         get { return ShowWarningsCheckbox.IsChecked.Value; }
      }

      protected override bool ShowInfo
      {
         get { return ShowInfoCheckbox.IsChecked.Value; }
      }

      protected override DataGrid SceneIssuesGrid
      {
         get { return SceneIssuesDataGrid; }
      }

      protected override void VerifySceneIntegrity( ISet<Entity> entities )
      {
         // Must only be called while the view is shown, since updateCollation is null outside Show
         // and Hide.
         G2Debug.Require( updateCollation != null );
         if ( Document == null || Document.SceneEntity == null )
         {
            return;
         }

         // Once null is stored, later sets in the same batch are not merged, because the AddRange
         // branch needs a non-null set.
         if ( entities == null )
         {
            entitiesToUpdate = null;
         }
         else if ( entitiesToUpdate != null )
         {
            entitiesToUpdate.AddRange( entities );
         }

         // Each request goes through the delayed update, and only DelayedVerify does the
         // verification.
         updateCollation.Update();
      }

      private void SearchTextChanged( object sender, TextChangedEventArgs e )
      {
         // Splits on single spaces, so "foo bar" becomes the terms "foo" and "bar"; empty or
         // whitespace-only text clears the search.
         SearchStrings = SearchText.Text.IsNullOrWhiteSpace() ? null : SearchText.Text.Split( ' ' );
         UpdateView( null, null );
      }

      private void ConstraintsChanged( object sender, RoutedEventArgs e )
      {
         ConstraintResult.DisableSoftConstraints = !Constraints.IsChecked.Value;
      }

      private void DelayedVerify()
      {
         if ( Document == null || Document.SceneEntity == null )
         {
            return;
         }

         var issues = new HashSet<SceneIssue>();
         // Passes the gathered set, or null, to the base VerifyIntegrity.
         VerifyIntegrity( Document.SceneEntity, issues, entitiesToUpdate );

         this.OnPropertyChanged( "IssueCount" );
         // Reset after the verification, so the next batch starts empty and a stored null is
         // cleared.
         entitiesToUpdate = new HashSet<Entity>();
      }

      private void SceneIssuesDataGridOnContextMenuOpening( object sender, ContextMenuEventArgs contextMenuEventArgs )
      {
         var issues = SceneIssuesDataGrid.SelectedItems.OfType<SceneIssueViewModel>().Select( vm => vm.SceneIssue );
         // Issues without a fixer are dropped, and the rest are grouped so that each fixer gets
         // one menu item covering all its selected issues.
         var grouped = issues.Where( i => i.Fixer != null ).ToLookup( i => i.Fixer );
         if ( grouped.Count == 0 )
         {
            //Note: Without this issue will have a 0 options fix context menu attached and an exception will be thrown on right click
            contextMenuEventArgs.Handled = true;
            return;
         }

         var menu = new ContextMenu();
         foreach ( var issueGroup in grouped )
         {
            var issueGroupList = issueGroup.ToList();
            var fixer = issueGroup.Key;
            // The fixer builds the header from the number of issues in its group.
            var menuItem = new MenuItem { Header = fixer.GetHeader( issueGroupList.Count ) };
            if ( fixer == NoFix.Instance )
            {
               // NoFix groups are shown but cannot be clicked, and get no Tag or handler.
               menuItem.IsEnabled = false;
            }
            else
            {
               // The click handler reads this fixer and issue list back from the Tag.
               menuItem.Tag = Tuple.Create( fixer, issueGroupList );
               menuItem.Click += SceneIssuesDataGridOnContextMenuClick;
            }
            menu.Items.Add( menuItem );
         }
         // The grid's menu is replaced on every opening, so items never carry over from an earlier
         // selection.
         SceneIssuesDataGrid.ContextMenu = menu;
      }

      private void SceneIssuesDataGridOnContextMenuClick( object sender, RoutedEventArgs routedEventArgs )
      {
         var menuItem = (MenuItem)sender;
         var tuple = (Tuple<ISceneIssueFixer, List<SceneIssue>>)menuItem.Tag;
         var fixer = tuple.Item1;
         var issues = tuple.Item2;

         // The fixer names the files it must change, and the check-out step must report IsAllowed
         // before Fix runs; otherwise nothing is fixed.
         var checkoutResult = ConstraintResult.Initialize( null );
         checkoutResult.AddFilesToCheckOut( fixer.FilesToCheckout( issues ) );
         checkoutResult = EntityFileActions.TryEnsureModifiableWithDialogOnError( checkoutResult );
         if ( checkoutResult.IsAllowed )
         {
            fixer.Fix( this.Scene, issues );
         }
      }
   }
}
