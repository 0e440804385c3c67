/*
 * Wraps the resource server's source-control calls for the editor: checking resources out,
 * optionally locking entity files, adding files to source control and tracking which open
 * resources hold unsaved edits. The public checkout methods funnel through
 * TryEnsureResourcesCheckedOut or TryEnsureEntityFilesCheckedOut, which pick the read-only files,
 * may ask the user, then call TryCheckOutResourcesInternal and TryCheckOutResourceInternal per
 * file. Entity-file flows raise the QueryCheckoutEntityFiles and QuerySubmitLockEntityFiles events
 * so a handler can cancel or choose locking. Files the user declined to lock are remembered in
 * intentionallyNotLockedResources, which is loaded at startup, pruned by TryPrepareEnvironment and
 * saved at shutdown, so later checkouts skip the lock prompt.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using RENNOTIX.Apps.Editor.Model.UserOptions;
using RENNOTIX.Base.SourceControl;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.G2Utility;
using static RENNOTIX.Tools.G2Utility.DisposableUtil;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.Services;
using RENNOTIX.Tools.Trace;
using RENNOTIX.Tools.UserDialog;
using RENNOTIX.ToolsBase.Controls;
using RENNOTIX.ToolsBase.Model.PluginServices;
using JetBrains.Annotations;

#endregion

namespace RENNOTIX.Apps.Editor.Model.SourceControl
{
	using SourceControl = RENNOTIX.Base.SourceControl.SourceControl;

	/// <summary>
	/// Implement source control services, through the resource server
	/// </summary>
	[PluginService( Description = "Implement source control services, through the resource server", Version = "1.0.0.0" )]
	[PluginDependency(typeof(IEditorSettingsService))]
	[PluginDependency(typeof(IUserSettingsService))]
	[UsedImplicitly]
	public class SourceControlService : ManagedStrictDisposable, ISourceControlService, IPlugin, IUserCustomizable
	{
		/// <summary>
		/// Both values feed the promptOnlyOnErrors parameter: PROMPT_ALWAYS passes false, so the
		/// checkout question is shown every time, while PROMPT_ONLY_ON_ERRORS passes true and shows
		/// it only when there is something to warn about.
		/// </summary>
		private const bool PROMPT_ALWAYS = false;
		private const bool PROMPT_ONLY_ON_ERRORS = true;
		private const string DEFAULT_CHECK_OUT_ENTITY_FILES_RESOURCES_CAPTION = "Checking out and locking entity files";

		[PluginStartup]
		public SourceControlService( IServiceManager doNotUse )
		{
			// Subscribed here and removed again in DisposeManagedResources, so the options
			// registry does not keep this service alive after Shutdown.
			UserOptionsManager.Instance.ReadyForUserOptions += userOptionsService_ReadyForUserOptions;

			// Must be filled before any IsEntityFile call; the set compares extensions ignoring
			// case, so "Entity" and "entity" both match.
			CollectionUtil.AddRange( entityFileExtensions, GetEntityFileExtensions() );
			modifiedResources = new List<ResourceID>();

			// Uses the same prefix as Shutdown, so the list saved under
			// "SourceControlService.IntentionallyNotLockedResources" is read back on the next
			// start.
			LoadSettings( "SourceControlService.", ServiceManager.Instance.GetServiceInstance<IUserSettingsService>().UserSettings );

			entityFileCommandPreparer = new EntityFileCommandPreparer( this );
			CommandManager.AddCommandPreparer( entityFileCommandPreparer );
		}

		[PluginShutdown]
		public void Shutdown()
		{
			// Settings are saved before Dispose so the remembered unlocked list is still intact
			// when written.
			CommandManager.RemoveCommandPreparer( entityFileCommandPreparer );
			SaveSettings( "SourceControlService.", ServiceManager.Instance.GetServiceInstance<IUserSettingsService>().UserSettings );
			Dispose();
		}

		public void LoadSettings( string prefix, IUserSettings settings )
		{
			List<string> intentionallyNotLockedResourceStrings;
			// When the setting is absent, the list keeps its current contents instead of being
			// cleared.
			if ( settings.TryGetSetting( prefix + "IntentionallyNotLockedResources", out intentionallyNotLockedResourceStrings ) )
			{
				intentionallyNotLockedResources.Clear();
				foreach ( string resource in intentionallyNotLockedResourceStrings )
				{
					intentionallyNotLockedResources.Add( resource.AsResourceID() );
				}
			}
		}

		public void SaveSettings( string prefix, IUserSettings settings )
		{
			List<string> intentionallyNotLockedResourceStrings = new List<string>();
			foreach ( ResourceID resource in intentionallyNotLockedResources )
			{
				intentionallyNotLockedResourceStrings.Add( resource.ToString() );
			}

			settings.SetUserSetting( prefix + "IntentionallyNotLockedResources", intentionallyNotLockedResourceStrings );
		}

		public event QuerySubmitLockEntityFilesHandler QuerySubmitLockEntityFiles;
		public event QueryCheckoutEntityFilesHandler QueryCheckoutEntityFiles;

		/// <summary>
		/// The getter reads the option object through its implicit conversion, while the setter
		/// writes its Value, so changes go through the user-options object rather than a local
		/// field.
		/// </summary>
		public bool AllowUnlockedCheckouts
		{
			get { return userOptions.AllowUnlockedCheckouts; }
			set { userOptions.AllowUnlockedCheckouts.Value = value; }
		}

		public bool TryPrepareEnvironment()
		{
			// Only resources with the entity-file extensions are queried, so statuses holds
			// checked-out entity files keyed by resource ID.
			Dictionary<ResourceID, ResourceSourceControlStatus> statuses;
			if ( ! ResourceSourceControl.GetStatusOfCheckedOutResources( SourceControl.Instance, out statuses, entityFileExtensions ) )
				return false;

			// Drops remembered entries that have no status in the returned map, so the
			// intentionally-unlocked list shrinks to files still checked out and does not grow
			// without bound.
			intentionallyNotLockedResources.RemoveAll( delegate ( ResourceID resourceID ) { return ! statuses.ContainsKey( resourceID ); } );

			List<ResourceID> unlockedEntityFiles = new List<ResourceID>();
			List<ResourceID> exclusivelyOpenedEntityFiles = new List<ResourceID>();
			List<LockedResource> otherSubmitLockedResources = new List<LockedResource>();
			foreach ( KeyValuePair<ResourceID, ResourceSourceControlStatus> pair in statuses )
			{
				ResourceID resourceID = pair.Key;

				if ( ! IsEntityFile( resourceID ) )
					continue;

				ResourceSourceControlStatus status = pair.Value;

				// An invalid status aborts the whole preparation; files already collected into the
				// lists are neither locked nor passed on.
				if ( ! status.valid )
				{
					Dialog.ShowError( string.Format( "Resource '{0}' is checked out, but does not have a valid source-control status.", resourceID ) );
					return false;
				}

				// A file lacking our submit lock needs locking; if someone else already holds a
				// submit lock it is also reported with that user so the event handler can show
				// who.
				if ( ! status.ourSubmitLock )
				{
					unlockedEntityFiles.Add( resourceID );

					if ( status.submitLocked )
						otherSubmitLockedResources.Add( new LockedResource( resourceID, status.otherSubmitLockUser ) );
				}

				if ( status.Attributes.Contains( "l" ) )
					exclusivelyOpenedEntityFiles.Add( resourceID );
			}

			if ( unlockedEntityFiles.IsNullOrEmpty() && exclusivelyOpenedEntityFiles.IsNullOrEmpty() )
				return true;

			// Called even when exclusivelyOpenedEntityFiles is empty but unlocked files exist,
			// since the early return above only fires when both lists are empty.
			ResourceSourceControl.SetExclusiveLock( SourceControl.Instance, exclusivelyOpenedEntityFiles, false );

			// All on an empty list is true, so when every unchecked file only had the "l"
			// attribute, unlockedEntityFiles is empty and this returns without asking.
			if ( IsIntentionallyNotLocked( unlockedEntityFiles ) )
				return true;

			// A cancelled query records these files as intentionally unlocked, so the next
			// TryPrepareEnvironment returns at the check above without raising the event again.
			if ( ! RaiseQuerySubmitLockEntityFiles( unlockedEntityFiles, otherSubmitLockedResources ) )
			{
				TraceSink.TraceInfo( GetType().Name, "Locking of the following resources cancelled by user:\n{0}", StringUtil.Join( "\n\t", unlockedEntityFiles ) );
				RegisterAsIntentionallyNotLocked( unlockedEntityFiles );
				return true;
			}

			// The result of Lock is not checked; preparation reports success either way.
			ResourceSourceControl.Lock( SourceControl.Instance, unlockedEntityFiles );

			return true;
		}

		/// <underlying>Operates on full resource IDs (base URL etc.)</underlying>
		public bool IsEntityFile( ResourceID resourceID )
		{
			return entityFileExtensions.Contains( resourceID.Extension );
		}

		/// <underlying>Operates on full resource IDs (base URL etc.)</underlying>
		public bool IsUnderSourceControl( ResourceID resourceID )
		{
			return ResourceSourceControl.IsUnderSourceControl( SourceControl.Instance, resourceID );
		}

		/// <underlying>Operates on full resource IDs (base URL etc.)</underlying>
		public bool ExistsOnServer( ResourceID resourceID )
		{
			// An invalid status means the server has no record, so the resource is treated as
			// absent.
			ResourceSourceControlStatus status = ResourceSourceControl.GetStatus( SourceControl.Instance, resourceID );
			if ( status.valid )
			{
				// You can delete a resource from the client even if it does not exist, in which case you can't checkout/submit it.
				bool deleted = ( status.headAction == "delete" );
				return ! deleted;
			}
			else
			{
				return false;
			}
		}

		/// <underlying>Operates on full resource IDs (base URL etc.)</underlying>
		public bool CanCheckOut( ResourceID resourceID )
		{
			// A writable or missing file cannot be checked out here, because IsFileReadOnly
			// returns false for both; only read-only files locked neither by another user nor by
			// us qualify.
			if ( ! IsFileReadOnly( resourceID ) )
				return false;

			ResourceSourceControlStatus status = ResourceSourceControl.GetStatus( SourceControl.Instance, resourceID );
			return ! status.locked && ! status.ourLock;
		}

		/// <underlying>Operates on full resource IDs (base URL etc.)</underlying>
		public CheckoutState TryCheckOutResource( ResourceID resourceID, bool failIfNotLatest )
		{
			return TryCheckOutResourceInternal( resourceID, GetGetLatestAction( failIfNotLatest ) );
		}

		/// <underlying>Operates on full resource IDs (base URL etc.)</underlying>
		public CheckoutState TryEnsureResourceCheckedOut( ResourceID resourceID, string caption, bool failIfNotLatest )
		{
			// Passing failIfNotLatest true maps to GetLatestAction.None, which makes the
			// single-file checkout refuse when a newer revision exists on the server.
			return TryEnsureResourcesCheckedOut( new[] { resourceID }, caption, GetGetLatestAction( failIfNotLatest ) );
		}

		/// <underlying>Operates on full resource IDs (base URL etc.)</underlying>
		public CheckoutState TryEnsureResourcesCheckedOut( IEnumerable<ResourceID> resourceIds, string caption, bool failIfNotLatest )
		{
			return TryEnsureResourcesCheckedOut( resourceIds, caption, GetGetLatestAction( failIfNotLatest ) );
		}

		/// <underlying>Operates on full resource IDs (base URL etc.)</underlying>
		public CheckoutState TryGetLatestEnsureResourcesCheckedOut( IEnumerable<ResourceID> resourceIds, string caption )
		{
			return TryEnsureResourcesCheckedOut( resourceIds, caption, GetLatestAction.GetRevisions );
		}

		/// <underlying>Operates on full resource IDs (base URL etc.)</underlying>
		public CheckoutState TryCheckOutEntityFile( ResourceID resourceID )
		{
			// The check-out variants pass PROMPT_ONLY_ON_ERRORS and a fixed caption, while the
			// ensure variants below always prompt with the caller's caption.
			return TryEnsureEntityFilesCheckedOut( new[] { resourceID }, DEFAULT_CHECK_OUT_ENTITY_FILES_RESOURCES_CAPTION, PROMPT_ONLY_ON_ERRORS );
		}

		/// <underlying>Operates on full resource IDs (base URL etc.)</underlying>
		public CheckoutState TryCheckOutEntityFiles( IEnumerable<ResourceID> allResourceIDs )
		{
			return TryEnsureEntityFilesCheckedOut( allResourceIDs, DEFAULT_CHECK_OUT_ENTITY_FILES_RESOURCES_CAPTION, PROMPT_ONLY_ON_ERRORS );
		}

		/// <underlying>Operates on full resource IDs (base URL etc.)</underlying>
		public CheckoutState TryEnsureEntityFileCheckedOut( ResourceID resourceID, string caption )
		{
			return TryEnsureEntityFilesCheckedOut( new[] { resourceID }, caption, PROMPT_ALWAYS );
		}

		/// <underlying>Operates on full resource IDs (base URL etc.)</underlying>
		public CheckoutState TryEnsureEntityFilesCheckedOut( IEnumerable<ResourceID> allResourceIDs, string caption )
		{
			return TryEnsureEntityFilesCheckedOut( allResourceIDs, caption, PROMPT_ALWAYS );
		}

		/// <param name="resourceID">Operates on full resource IDs (base URL etc.)</param>
		public bool TryEnsureResourceUnderSourceControl( ResourceID resourceID, string caption, out bool addPerformed )
		{
			return TryEnsureResourcesUnderSourceControl( ListUtil.GetSingleElementList( resourceID ), caption, out addPerformed );
		}

		/// <param name="resourceIDs">Operate on full resource IDs (base URL etc.)</param>
		public bool TryEnsureResourcesUnderSourceControl( IEnumerable<ResourceID> resourceIDs, string caption, out bool addPerformed )
		{
			addPerformed = false;

			// A set, so an ID given twice is listed and added only once.
			Set<ResourceID> notInSourceControlResourceIDs = new Set<ResourceID>();
			foreach ( ResourceID resourceID in resourceIDs )
			{
				if ( ! IsUnderSourceControl( resourceID ) )
					notInSourceControlResourceIDs.Add( resourceID );
			}

			// Nothing missing means success with addPerformed left false, and no dialog is shown.
			if ( notInSourceControlResourceIDs.Count == 0 )
				return true;

			{
				StringBuilder sb = new StringBuilder();
				foreach ( ResourceID resourceID in notInSourceControlResourceIDs )
				{
					sb.AppendLine( resourceID.ToString() );
				}

				string[] answers = { "&Add", "Do&n't Add" };

				int answer = Dialog.Ask( new DialogQuestion( caption, sb.ToString(), answers, "&Add" ) );

				// The returned index is looked up in the same answers array, so comparing the
				// label text decides the choice.
				if ( answers[answer] == "Do&n't Add" )
					return false;
			}

			{
				StringBuilder sb = new StringBuilder();
				foreach ( ResourceID resourceID in notInSourceControlResourceIDs )
				{
					// Each resource is tried independently; one failure does not stop later
					// additions.
					if ( ResourceSourceControl.AddToSourceControl( SourceControl.Instance, resourceID ) )
						addPerformed = true;
					else
						sb.AppendLine( resourceID.ToString() );
				}

				if ( sb.Length > 0 )
					Dialog.ShowWarning( "The following files could not be added to source control:\n\n" + sb );

				// True only when every addition succeeded, so the result can be false while
				// addPerformed is true after a partial add.
				return ( sb.Length == 0 );
			}
		}

		public bool GetLatest( IEnumerable<ResourceID> resourceIDs )
		{
			return ResourceSourceControl.GetLatest( SourceControl.Instance, resourceIDs );
		}

		public bool IsCheckedOut( ResourceID resourceID )
		{
			// A writable file under source control counts as checked out; a missing file is never
			// read-only, so it depends only on IsUnderSourceControl.
			return ( ! IsFileReadOnly( resourceID ) && IsUnderSourceControl( resourceID ) );
		}

		/// <summary>
		/// Callers keep this list in step with the editor's unsaved state;
		/// TryCheckOutResourceInternal reads it to block checkouts that would fetch a newer
		/// revision over unsaved edits.
		/// </summary>
		public void SetResourceModifiedStatus( ResourceID resourceID, bool modified )
		{
			if ( modified )
			{
				// Guarded so the list holds each ID at most once, and a single Remove then clears
				// it.
				if ( ! modifiedResources.Contains( resourceID ) )
					modifiedResources.Add( resourceID );
			}
			else
			{
				modifiedResources.Remove( resourceID );
			}
		}

		public void ClearResourceModifiedStatus()
		{
			modifiedResources.Clear();
		}

		protected override void DisposeManagedResources()
		{
			UserOptionsManager.Instance.ReadyForUserOptions -= userOptionsService_ReadyForUserOptions;
		}

		private void userOptionsService_ReadyForUserOptions( IUserOptionsRegistry registry )
		{
			registry.AddProperties( "SourceControlService.", userOptions );
		}

		private CheckoutState TryEnsureResourcesCheckedOut( IEnumerable<ResourceID> allResourceIDs, string caption, GetLatestAction getLatestAction )
		{
			// Files that are already writable or do not exist are dropped, so an all-writable
			// input returns CheckedOut without a dialog.
			List<ResourceID> readOnlyResourceIDs = allResourceIDs.Where( IsFileReadOnly ).ToList();

			if ( readOnlyResourceIDs.Count == 0 )
				return CheckoutState.CheckedOut;

			string[] answers = { "Check &Out", DialogQuestion.Cancel };

			DialogQuestion question = new DialogQuestion( caption, StringUtil.Join( "\n", readOnlyResourceIDs ), answers, "Check &Out" );
			int answer = Dialog.Ask( question );
			if ( answers[answer] == DialogQuestion.Cancel )
				return CheckoutState.Cancelled;

			// Plain resources are never submit-locked, hence lockingEnabled false.
			return TryCheckOutResourcesInternal( readOnlyResourceIDs, getLatestAction, false );
		}

		private CheckoutState TryEnsureEntityFilesCheckedOut( IEnumerable<ResourceID> allResourceIDs, string caption, bool promptOnlyOnErrors )
		{
			List<ResourceID> readOnlyResourceIDs;
			List<LockedResource> notLockableByYouResources, exclusiveOpenResources;
			List<ResourceID> haveRevisionNotLatestResourceIDs;

			// Classification stops at the first read-only file with no valid status and reports
			// Failed before any checkout.
			if ( ! ClassifyResources( allResourceIDs, out readOnlyResourceIDs, out notLockableByYouResources, out exclusiveOpenResources, out haveRevisionNotLatestResourceIDs ) )
				return CheckoutState.Failed;

			if ( readOnlyResourceIDs.Count == 0 )
				return CheckoutState.CheckedOut;

			// With unlocked checkouts allowed the server copy may be fetched during checkout;
			// otherwise no fetch happens and a stale revision makes the checkout fail.
			GetLatestAction getLatestAction = AllowUnlockedCheckouts ? GetLatestAction.IfNotLockedByMeNoOverwriteIfWriteable : GetLatestAction.None;

			IEnumerable<ResourceID> notLockableByYouIDs = notLockableByYouResources.Select( lockedResource => lockedResource.ResourceID );
			bool lockingEnabled = false;
			if ( AllowUnlockedCheckouts )
			{
				// As this is a convenience feature - 
				// if there already is a warning from the editor about the resource checkout settings we don't need to do an
				// additional modal dialog.
				lockingEnabled = ! IsIntentionallyNotLocked( notLockableByYouIDs ) || ! IsIntentionallyNotLocked( readOnlyResourceIDs );
			}

			// True when there is something to warn about: another user's exclusive lock, a stale
			// revision that will not be fetched, or files others have locked while unlocked
			// checkouts are not allowed.
			bool warningOrQuestionAlreadyAsked = ( ! exclusiveOpenResources.IsNullOrEmpty() || ( getLatestAction == GetLatestAction.None && ! haveRevisionNotLatestResourceIDs.IsNullOrEmpty() ) || ( ! AllowUnlockedCheckouts && ! notLockableByYouIDs.IsNullOrEmpty() ) );
			bool promptNow = lockingEnabled || warningOrQuestionAlreadyAsked;

			// promptOnlyOnErrors false means the query is raised regardless; the handler then sets
			// lockingEnabled through args.LockingEnabled.
			if ( ! promptOnlyOnErrors || promptNow )
			{
				if ( ! RaiseQueryCheckoutEntityFiles( caption, readOnlyResourceIDs, notLockableByYouResources, exclusiveOpenResources, haveRevisionNotLatestResourceIDs, out lockingEnabled ) )
				{
					TraceSink.TraceInfo( GetType().Name, "Checkout cancelled by user." );
					return CheckoutState.Cancelled;
				}
				// Files others hold are remembered whatever the choice; the checked-out files are
				// remembered only when the user turned locking off.
				RegisterAsIntentionallyNotLocked( notLockableByYouIDs );
				if ( ! lockingEnabled )
					RegisterAsIntentionallyNotLocked( readOnlyResourceIDs );
			}
			else
			{
				// Reached only when no prompt is needed. With unlocked checkouts disallowed this
				// yields true; with them allowed, lockingEnabled was false above, meaning every
				// file is remembered as unlocked, so this yields false.
				lockingEnabled = ! AllowUnlockedCheckouts || ! IsIntentionallyNotLocked( readOnlyResourceIDs );
			}

			return TryCheckOutResourcesInternal( readOnlyResourceIDs, getLatestAction, lockingEnabled );
		}

		private CheckoutState TryCheckOutResourcesInternal( IEnumerable<ResourceID> readOnlyResourceIDs, GetLatestAction getLatestAction, bool lockingEnabled )
		{
			// Processing stops at the first Failed or Cancelled file; earlier files stay checked
			// out and, if enabled, locked.
			foreach ( ResourceID readOnlyResourceID in readOnlyResourceIDs )
			{
				CheckoutState checkoutState = TryCheckOutResourceInternal( readOnlyResourceID, getLatestAction );
				switch ( checkoutState )
				{
					case CheckoutState.Failed:
						return CheckoutState.Failed;
					case CheckoutState.CheckedOut:
						// A lock is attempted only after a successful checkout, and a lock failure
						// turns the whole call into Failed unless unlocked checkouts are allowed.
						if ( lockingEnabled )
						{
							if ( ! TryEnsureResourceSubmitLocked( readOnlyResourceID ) )
								return CheckoutState.Failed;
						}
						break;
					// TryCheckOutResourceInternal can also return Cancelled when it finds unsaved
					// edits; that stops the loop and is reported to the caller.
					case CheckoutState.Cancelled:
						return CheckoutState.Cancelled;
					default:
						// The loop continues after this, so an unexpected state leaves the file
						// treated like a success.
						G2Debug.Fail( "Unknown CheckoutState value {0}", checkoutState );
						break;
				}
			}

			return CheckoutState.CheckedOut;
		}

		private bool TryEnsureResourceSubmitLocked( ResourceID resourceID )
		{
			// The status is reread after locking because a true return alone is not accepted; the
			// file must also show ourLock.
			bool success = ResourceSourceControl.Lock( SourceControl.Instance, new[] { resourceID } );

			ResourceSourceControlStatus status = ResourceSourceControl.GetStatus( SourceControl.Instance, resourceID );
			if ( ! ( success && status.ourLock ) )
			{
				// With unlocked checkouts allowed, a failed lock is silently tolerated and the
				// checkout still counts as successful.
				if ( ! AllowUnlockedCheckouts )
				{
					Dialog.ShowError( string.Format( "Unable to lock checked-out resource '{0}'.", resourceID ) );
					return false;
				}
			}

			return true;
		}

		private static bool ClassifyResources( IEnumerable<ResourceID> allResourceIDs,
			out List<ResourceID> readOnlyResourceIDs,
			out List<LockedResource> notLockableByYouResources,
			out List<LockedResource> exclusiveOpenResources,
			out List<ResourceID> haveRevisionNotLatestResourceIDs )
		{
			readOnlyResourceIDs = new List<ResourceID>();
			notLockableByYouResources = new List<LockedResource>();
			exclusiveOpenResources = new List<LockedResource>();
			haveRevisionNotLatestResourceIDs = new List<ResourceID>();

			foreach ( ResourceID resourceID in allResourceIDs )
			{
				// Writable or missing files are skipped entirely and appear in no list.
				if ( ! IsFileReadOnly( resourceID ) )
					continue;

				ResourceSourceControlStatus status = ResourceSourceControl.GetStatus( SourceControl.Instance, resourceID );

				if ( ! status.valid )
				{
					Dialog.ShowError( string.Format( "Resource '{0}' is read-only but not under source control.", resourceID ) );
					return false;
				}

				// Files locked by someone else are split into exclusive locks and ordinary locks,
				// each paired with the lock holder's name.
				if ( status.locked && ! status.ourLock )
				{
					LockedResource lockedResource = new LockedResource( resourceID, status.otherLockUser );
					if ( status.ExclusiveLocked )
						exclusiveOpenResources.Add( lockedResource );
					else
						notLockableByYouResources.Add( lockedResource );
				}

				// Despite the list name, a read-only file already in our change list is left out,
				// so it is not checked out again.
				if ( ! status.inOurChangeList )
					readOnlyResourceIDs.Add( resourceID );

				if ( status.haveRevision != status.headRevision )
					haveRevisionNotLatestResourceIDs.Add( resourceID );
			}

			return true;
		}

		private CheckoutState TryCheckOutResourceInternal( ResourceID resourceID, GetLatestAction getLatestAction )
		{
			using ( WaitCursor.Show() )
			{
				// The user can get latest of his modified resource which will <i>unintentionally</i> overwrite his modified version of the resource.
				// Checking out first while forcing getting the latest version would also destroy the modified version.
				// So we disallow this.
				// Workflow should be...
				// (version in editor) -> get latest -> use updated version -> ...
				if ( modifiedResources.Contains( resourceID ) && getLatestAction != GetLatestAction.None )
				{
					Dialog.ShowError( string.Format( "The version of '{0}' in the editor is not the same as on disk. Checking out can, and will probably, result in overwriting newer data. This operation is not allowed from the editor.", resourceID ) );
					return CheckoutState.Cancelled;
				}

				// Without a fetch, checking out a stale revision would edit an old copy, so the
				// revision check below refuses it instead.
				if ( getLatestAction == GetLatestAction.None )
				{
					ResourceSourceControlStatus preStatus = ResourceSourceControl.GetStatus( SourceControl.Instance, resourceID );

					if ( ! preStatus.valid )
					{
						Dialog.ShowError( string.Format( "Can't check out. '{0}' does not have a valid source control status", resourceID ) );
						return CheckoutState.Failed;
					}

					if ( preStatus.haveRevision != preStatus.headRevision )
					{
						Dialog.ShowError( string.Format( "Can't check out. '{0}' can't check out because there is a later version on the server", resourceID ) );
						return CheckoutState.Failed;
					}
				}

				if ( ! ResourceSourceControl.CheckOut( SourceControl.Instance, resourceID, getLatestAction ) )
				{
					Dialog.ShowError( string.Format( "File could not be checked out. Maybe you do not have permission for this operation." ) );
					return CheckoutState.Failed;
				}

				// A file still read-only after a reported successful checkout is diagnosed from a
				// fresh status: another user's lock, our own lingering lock, or an unknown cause,
				// all reported as Failed.
				if ( IsFileReadOnly( resourceID ) )
				{
					ResourceSourceControlStatus postStatus = ResourceSourceControl.GetStatus( SourceControl.Instance, resourceID );
					if ( postStatus.locked )
					{
						Dialog.ShowError( string.Format( "Can't check out. '{0}' is locked by another user: {1}.", resourceID, postStatus.otherOpenUser ) );
						return CheckoutState.Failed;
					}

					if ( postStatus.ourLock )
					{
						Dialog.ShowError( string.Format( "'{0}' is locked. This may be due to a failed submit (caused by missing files or unresolved conflicts). You need to unlock this file and try again.", resourceID ) );
						return CheckoutState.Failed;
					}

					Dialog.ShowError( string.Format( "After check-out the file '{0}' is unexpectedly still read-only.", resourceID ) );
					return CheckoutState.Failed;
				}

				return CheckoutState.CheckedOut;
			}
		}

		private static bool IsFileReadOnly( ResourceID resourceID )
		{
			ResourceInfo info = Singleton<ResourceDatabase>.Instance.GetResourceInfo( resourceID );
			// A missing file reports false, so callers treat nonexistent resources like writable
			// ones.
			return ( info.Exists && info.IsReadOnly );
		}

		private static IEnumerable<string> GetEntityFileExtensions()
		{
			return new[] { "entity", "template", "include", "brick" };
		}

		private bool RaiseQueryCheckoutEntityFiles( string reason, IEnumerable<ResourceID> readOnlyResourceIDs, IEnumerable<LockedResource> notLockableByYouResources, IEnumerable<LockedResource> exclusiveOpenResources, IEnumerable<ResourceID> haveRevisionNotLatestResourceIDs, out bool lockingEnabled )
		{
			QueryCheckoutEntityFileEventArgs args = new QueryCheckoutEntityFileEventArgs( reason, readOnlyResourceIDs, notLockableByYouResources, exclusiveOpenResources, haveRevisionNotLatestResourceIDs );
			// With no subscriber, the outcome comes from the values the args object holds after
			// construction.
			if ( QueryCheckoutEntityFiles !=  null )
				QueryCheckoutEntityFiles( args );
			lockingEnabled = args.LockingEnabled;
			return ! args.Cancel;
		}

		private bool RaiseQuerySubmitLockEntityFiles( IEnumerable<ResourceID> unlockedResources, IEnumerable<LockedResource> notLockableByYouResources )
		{
			QuerySubmitLockEntityFilesEventArgs args = new QuerySubmitLockEntityFilesEventArgs( unlockedResources, notLockableByYouResources );
			if ( QuerySubmitLockEntityFiles != null )
				QuerySubmitLockEntityFiles( args );
			return ! args.Cancel;
		}

		private bool IsIntentionallyNotLocked( IEnumerable<ResourceID> resourceIDs )
		{
			// All returns true for an empty sequence, so an empty list always counts as
			// intentionally unlocked.
			return resourceIDs.All( intentionallyNotLockedResources.Contains );
		}

		private void RegisterAsIntentionallyNotLocked( IEnumerable<ResourceID> resourceIDs )
		{
			foreach ( ResourceID resourceID in resourceIDs )
			{
				// Guarded so repeated refusals do not add duplicates to the list that is saved
				// with the settings.
				if ( ! intentionallyNotLockedResources.Contains( resourceID ) )
					intentionallyNotLockedResources.Add( resourceID );
			}
		}

		private GetLatestAction GetGetLatestAction( bool failIfNotLatest )
		{
			// true selects None, which makes TryCheckOutResourceInternal reject stale revisions;
			// false selects GetRevisions, which fetches during checkout but is refused for files
			// with unsaved edits.
			return failIfNotLatest ? GetLatestAction.None : GetLatestAction.GetRevisions;
		}

		/// <summary>
		/// Persisted across sessions through LoadSettings and SaveSettings; a List, so lookups are
		/// linear in its size.
		/// </summary>
		private readonly List<ResourceID> intentionallyNotLockedResources = new List<ResourceID>();
		private readonly HashSet<string> entityFileExtensions = new HashSet<string>( StringComparer.OrdinalIgnoreCase );
		private readonly SourceControlUserOptions userOptions = new SourceControlUserOptions();
		private readonly List<ResourceID> modifiedResources;
		private EntityFileCommandPreparer entityFileCommandPreparer;
	}
}
