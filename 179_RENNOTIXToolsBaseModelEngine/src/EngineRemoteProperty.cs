using System;
using System.Collections.Generic;
using System.ComponentModel;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.EngineInterface;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Editor.Services;

namespace RENNOTIX.ToolsBase.Model.Engine
{
	/// <summary>
	/// Editor-side value mirrored to each connected engine site, one PropertySiteInstance per site
	/// name.
	/// </summary>
	internal class EngineRemoteProperty<T>
		: IRemoteProperty<T>, INotifyPropertyChanged
	{
		// holds a per engine instance of this class
		private class PropertySiteInstance : INotifyRemotePropertyChanged
		{
			public event PropertyChangedEventHandler RemotePropertyChanged;

			public void RaiseRemotePropertyChanged(string propertyName)
			{
				if (RemotePropertyChanged != null)
				{
					RemotePropertyChanged(this, new PropertyChangedEventArgs(propertyName));
				}
			}
		}


		#region Member Variables

		// will have one instance of this object per engine instance
		private readonly Dictionary<string, PropertySiteInstance> propertySiteInstances = new Dictionary<string, PropertySiteInstance>();

		// the owner of this property
		private readonly IEngineRemotePropertyHost propertyOwner;
		// the name of this property
		private readonly string propertyName;
		// the value of this property
		private T propertyValue;

		private readonly EngineRemotePropertyFlags flags;

		#endregion


		#region Life Cycle

		/// <summary>
		/// Subscribes to the controller list events and never unsubscribes, so the list keeps this
		/// property alive.
		/// </summary>
		public EngineRemoteProperty(EngineControllerList engineControllerList, IEngineRemotePropertyHost propertyOwner, string propertyName, T initialValue)
		{
			this.propertyName = propertyName;
			propertyValue = initialValue;
			this.propertyOwner = propertyOwner;

			engineControllerList.ActiveEngineConnectedToControl += OnActiveEngineConnectedToControl;
			engineControllerList.ActiveEngineDisconnectedFromControl += OnActiveEngineDisconnectedFromControl;
			engineControllerList.OnTransmitRemoteProperty += OnTransmitRemoteProperty;
			engineControllerList.OnPassiveEngineAdded += OnPassiveEngineAdded;
			engineControllerList.OnPassiveEngineRemoved += OnPassiveEngineRemoved;
		}


		public EngineRemoteProperty(EngineControllerList engineControllerList, IEngineRemotePropertyHost propertyOwner, string propertyName, T initialValue, EngineRemotePropertyFlags flags)
			: this(engineControllerList, propertyOwner, propertyName, initialValue)
		{
			// Without flags the value is sent to passive engines too, not only the active one.
			this.flags = flags;
		}

		#endregion


		#region IRemoteProperty<T> Interface

		public T Value
		{
			get
			{
				return propertyValue;
			}

			set
			{
				// Compares with the default equality comparer, so a null current value is handled;
				// ForceValue sets it anyway.
				if (EqualityComparer<T>.Default.Equals(propertyValue, value) == false)
				{
					ForceValue = value;
				}
			}
		}


		// set the value without caring if it is dirty or not
		public T ForceValue
		{
			set
			{
				propertyValue = value;

				RaiseRemotePropertyChanged();
				RaisePropertyChanged();
				OnPropertyChanged("Value");
			}
		}


		public event EventHandler ValueChanged;

		#endregion


		#region Public Methods

		/// <summary>
		/// Swaps the value in only while the event for that one site is raised, so handlers must
		/// read it synchronously; other sites keep seeing the original.
		/// </summary>
		public void TransmitNewValue(IEngineController engine, T newValue)
		{
			// in order to send the property to just a single engine, we temporarily set the value
			// for that engine and then restore after the remote is issued.  This way, other engines
			// will get the original value
			T currentValue = propertyValue;

			propertyValue = newValue;
			// Has no effect when the site is not registered, or when the property is active-only
			// and the site is not the active one.
			RaiseRemotePropertyChanged(engine.Connection.SiteName);

			propertyValue = currentValue;
		}

		#endregion


		#region INotifyPropertyChanged Interface

		public event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged(string propertyName1)
		{
			if ((PropertyChanged != null) && (propertyName1 != null))
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName1));
			}
		}

		#endregion


		#region Implementation

		/// <summary>
		/// Raised for every registered site; with ActiveEngineOnly only the active site is
		/// registered, so it is the only one notified.
		/// </summary>
		private void RaiseRemotePropertyChanged()
		{
			foreach (PropertySiteInstance propertyRemoteSiteInstance in propertySiteInstances.Values)
			{
				propertyRemoteSiteInstance.RaiseRemotePropertyChanged(propertyName);
			}
		}


		private void RaiseRemotePropertyChanged(string siteName)
		{
			// !instance only means that ALL engines get the property changed
			if (IsActiveEngineOnly && siteName != EngineConnectionController.ActiveEngineSiteName)
				return;

			PropertySiteInstance propertyRemoteSiteInstance;
			if (!propertySiteInstances.TryGetValue(siteName, out propertyRemoteSiteInstance))
				return;

			propertyRemoteSiteInstance.RaiseRemotePropertyChanged(propertyName);
		}


		private void RaisePropertyChanged()
		{
			propertyOwner.RaisePropertyChanged(propertyName);

			if (ValueChanged != null)
			{
				ValueChanged(this, EventArgs.Empty);
			}
		}


		private void OnActiveEngineConnectedToControl()
		{
			// The active engine must not connect twice without a disconnect in between, or the
			// existing site would be replaced without being unregistered.
			G2Debug.Assert(!propertySiteInstances.ContainsKey(EngineConnectionController.ActiveEngineSiteName));
			propertySiteInstances[EngineConnectionController.ActiveEngineSiteName] = new PropertySiteInstance();
			RemoteProperty.Register(propertySiteInstances[EngineConnectionController.ActiveEngineSiteName], this, EngineConnectionController.ActiveEngineSiteName, propertyName, "Value");
		}


		private void OnActiveEngineDisconnectedFromControl()
		{
			// Unregisters before removing the local site, matching the register order in reverse.
			RemoteProperty.Unregister(EngineConnectionController.ActiveEngineSiteName, propertyName);
			propertySiteInstances.Remove(EngineConnectionController.ActiveEngineSiteName);
		}


		private void OnTransmitRemoteProperty(IEngineController engine)
		{
			RaiseRemotePropertyChanged(engine.Connection.SiteName);
		}


		private void OnPassiveEngineAdded(IEngineController engine)
		{
			// Active-only properties never register passive sites, so the removal handler skips
			// too, to stay symmetric.
			if (IsActiveEngineOnly)
				return;

			// store and setup a property instance for the passive engine
			string engineSiteName = engine.Connection.SiteName;
			G2Debug.Assert(!propertySiteInstances.ContainsKey(engineSiteName));
			propertySiteInstances[engineSiteName] = new PropertySiteInstance();
			RemoteProperty.Register(propertySiteInstances[engineSiteName], this, engineSiteName, propertyName, "Value");

			// pass the new value to the passive engine so it may initialize to the proper result
			RaiseRemotePropertyChanged(engineSiteName);
		}


		void OnPassiveEngineRemoved(IEngineController engine)
		{
			if (IsActiveEngineOnly)
				return;

			string engineSiteName = engine.Connection.SiteName;
			if (propertySiteInstances.Remove(engineSiteName))
				RemoteProperty.Unregister(engineSiteName, propertyName);
		}


		private bool IsActiveEngineOnly
		{
			get { return ((flags & EngineRemotePropertyFlags.ActiveEngineOnly) != 0); }
		}

		#endregion
	}
}
