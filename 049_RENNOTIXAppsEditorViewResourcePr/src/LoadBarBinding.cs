/*
 * Keeps a toolstrip progress bar and its tooltip in step with the load states of the service's
 * live resource list, counted for the platform chosen in the filter binding. List changes are
 * routed through the limiter's Invoke, and its Invoked event runs the recount, while a platform
 * filter change recounts directly. Disposal unhooks all three subscriptions before the limiter
 * itself is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Base.Model.EngineResourceGraph;
using System.Collections.Specialized;
using System.Windows.Forms;

namespace RENNOTIX.Apps.Editor.View.ResourceProfiler
{
	/// <summary>
	/// Attaches to an instance of RuntimeResourceService/RuntimeResourceListFilterBinding
	/// and attaches to the supplied loadbar control to display the load state of the
	/// current service instance
	/// </summary>
	internal sealed class LoadBarBinding : DisposableUtil.ManagedStrictDisposable
	{
		internal LoadBarBinding(RuntimeResourceService service, ToolStripProgressBar loadBar, RuntimeResourceListFilterBinding filterBinding)
		{
			this.service = service;
			this.loadBar = loadBar;
			this.filterBinding = filterBinding;

			// Each subscription here is removed in DisposeManagedResources, so any handler added
			// must also be unhooked there.
			service.LiveManager.List.CollectionChanged += new NotifyCollectionChangedEventHandler(service_LiveManager_List_CollectionChanged);
			loadBarUpdateLimiter.Invoked += new GenericDelegates.VoidFunc(UpdateLoadBar);
			filterBinding.TargetPlatformFilterChanged += new ValueChangedHandler<TargetPlatform>(filter_TargetPlatformFilterChanged);
		}

		#region Dispose

		protected override void DisposeManagedResources()
		{
			service.LiveManager.List.CollectionChanged -= new NotifyCollectionChangedEventHandler(service_LiveManager_List_CollectionChanged);
			filterBinding.TargetPlatformFilterChanged -= new ValueChangedHandler<TargetPlatform>(filter_TargetPlatformFilterChanged);

			if (loadBarUpdateLimiter != null)
			{
				loadBarUpdateLimiter.Invoked	-= new GenericDelegates.VoidFunc(UpdateLoadBar);
			}

			// Runs after the Invoked handler is removed, so the limiter no longer calls
			// UpdateLoadBar while being disposed.
			DisposableUtil.DisposeAndNull(ref loadBarUpdateLimiter);

			service		= null;
			loadBar		= null;
			filterBinding = null;
		}

		#endregion

		#region event responders

		private void service_LiveManager_List_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Goes through the limiter rather than calling UpdateLoadBar, since each recount
			// queries the list once per load state.
			loadBarUpdateLimiter.Invoke();
		}

		private void filter_TargetPlatformFilterChanged(TargetPlatform newValue, TargetPlatform oldValue)
		{
			// Calls the recount directly, bypassing the limiter, so the bar reflects the new
			// platform at once.
			UpdateLoadBar();
		}

		#endregion

		#region private helpers

		/// <summary>
		/// The brute force way but what can you do...
		/// </summary>
		private void UpdateLoadBar()
		{
			// The floor of 1 keeps Maximum positive: with zero resources the bar gets Maximum 1
			// and Value 0, so it shows empty.
			loadBar.Maximum = Math.Max(service.LiveManager.List.GetCount(filterBinding.TargetPlatformFilter.ID), 1);
			loadBar.Value	= service.LiveManager.List.GetCount(filterBinding.TargetPlatformFilter.ID, LoadState.Loaded);
			
			// The total comes first, then one GetCount per load state, each filtered by the same
			// platform ID.
			loadBar.ToolTipText = string.Format(
				"{0} resources, {1} not loaded, {2} loading, {3} updating, {4} failed, {5} loaded."
				, service.LiveManager.List.GetCount(filterBinding.TargetPlatformFilter.ID)
				, service.LiveManager.List.GetCount(filterBinding.TargetPlatformFilter.ID, LoadState.NotLoaded	)
				, service.LiveManager.List.GetCount(filterBinding.TargetPlatformFilter.ID, LoadState.Loading	)
				, service.LiveManager.List.GetCount(filterBinding.TargetPlatformFilter.ID, LoadState.Updating	)
				, service.LiveManager.List.GetCount(filterBinding.TargetPlatformFilter.ID, LoadState.Failed		)
				, service.LiveManager.List.GetCount(filterBinding.TargetPlatformFilter.ID, LoadState.Loaded	)
			);
		}

		#endregion

		private ToolStripProgressBar loadBar;

		private RuntimeResourceListFilterBinding filterBinding;

		private RuntimeResourceService service;

		/// <summary>
		/// use a flood protected delegate as the update method is rather brute force
		/// </summary>
		private FloodProtectedDelegate loadBarUpdateLimiter = new FloodProtectedDelegate();
	}
}
