/*
 * Keeps the checkboxes of a dock window in two-way sync with the snapping settings of the active
 * engine. Source and target snap kinds are held as uint bit masks of ESnapType flags. Each bool
 * property reads or toggles one bit, and each change is pushed to the engine through
 * WriteEngineState. Engine change notifications come back through the handler list and refresh the
 * local copies unless the view is writing at that moment. Settings are saved and loaded under a
 * key prefix given by the caller.
 */
using System.Windows.Forms;
using RENNOTIX.Editor.Services;
using RENNOTIX.ToolsBase.Model.Engine;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Trace;
using RENNOTIX.ToolsBase.Docking;
using System.ComponentModel;

namespace RENNOTIX.Tools.Editor.Views.SnapSettings
{
	/// <summary>
	/// This class implements the view for changing and presenting the snapping
	/// settings (source and target) of the current engine.
	/// </summary>
	internal sealed partial class SnapSettingsView : DockWindow, IUserCustomizable
	{
		/// <summary>
		/// Holds the engine property subscriptions; Dispose clears it so the view stops getting
		/// notifications.
		/// </summary>
		private readonly PropertyChangeHandlerList changeList = new PropertyChangeHandlerList();

		public SnapSettingsView(EngineControllerList engines)
		{
			this.engines = engines;
			InitializeComponent();
			// The designer binds the source only to the type, so this points the checkbox bindings
			// at this instance; it must follow InitializeComponent, which creates the binding
			// source.
			this.snapSettingsViewBindingSource.DataSource = this;

			// Both mask properties share one handler, which rereads all three snapping values.
			this.changeList.Add(engines.Snapping, "SourceSnapTypes", this.OnEngineControlSnappingPropertyChanged);
			this.changeList.Add(engines.Snapping, "TargetSnapTypes", this.OnEngineControlSnappingPropertyChanged);
			this.changeList.Add(engines.ActiveEngine.Connection, "IsConnected", this.OnEngineControlConnectionChanged);
		}

		/// <summary>
		/// Saves source and target snaps to user settings
		/// </summary>
		/// <param name="prefix"></param>
		/// <param name="userSettings"></param>
		public void SaveSettings(string prefix, IUserSettings userSettings)
		{
			// The keys are the prefix plus a fixed name and must match those read in LoadSettings.
			userSettings.SetUserSetting(prefix + "SourceSnapTypes", this.sourceSnapTypes);
			userSettings.SetUserSetting(prefix + "TargetSnapTypes", this.targetSnapTypes);
			userSettings.SetUserSetting(prefix + "UseAxisConstraintsForSnapping", this.useAxisConstraintsForSnapping);
		}

        /// <summary>
        /// Loads source and target snaps back
        /// </summary>
        /// <param name="prefix"></param>
        /// <param name="userSettings"></param>
        public void LoadSettings(string prefix, IUserSettings userSettings)
		{
			// TryGetSetting writes straight into the field; on a miss the default below replaces
			// whatever it wrote.
			if(!userSettings.TryGetSetting(prefix + "SourceSnapTypes", out this.sourceSnapTypes))
			{
				this.sourceSnapTypes = (uint)(ESnapType.Vertex | ESnapType.EdgeMidpoint | ESnapType.Pivot);
			}
			if(!userSettings.TryGetSetting(prefix + "TargetSnapTypes", out this.targetSnapTypes))
			{
				this.targetSnapTypes = (uint)(ESnapType.Vertex | ESnapType.EdgeMidpoint | ESnapType.Pivot);
			}
			if(!userSettings.TryGetSetting(prefix + "UseAxisConstraintsForSnapping", out this.useAxisConstraintsForSnapping))
			{
				this.useAxisConstraintsForSnapping = false;
			}
			
			// Pushes the loaded values to the engine, which has no effect while disconnected.
			this.WriteEngineState();
		}

		public bool SourcePivot
		{
			get { return this.IsSet(this.sourceSnapTypes, ESnapType.Pivot); }
			set { this.SetSourceSnapType(ESnapType.Pivot, value); }
		}

		public bool SourceVertex
		{
			get { return this.IsSet(this.sourceSnapTypes, ESnapType.Vertex); }
			set { this.SetSourceSnapType(ESnapType.Vertex, value); }
		}

		public bool SourceEdgeMidpoint
		{
			get { return this.IsSet(this.sourceSnapTypes, ESnapType.EdgeMidpoint); }
			set { this.SetSourceSnapType(ESnapType.EdgeMidpoint, value); }
		}

		public bool TargetPivot
		{
			get { return this.IsSet(this.targetSnapTypes, ESnapType.Pivot); }
			set { this.SetTargetSnapType(ESnapType.Pivot, value); }
		}

		public bool TargetVertex
		{
			get { return this.IsSet(this.targetSnapTypes, ESnapType.Vertex); }
			set { this.SetTargetSnapType(ESnapType.Vertex, value); }
		}

		public bool TargetEdge
		{
			get { return this.IsSet(targetSnapTypes, ESnapType.Edge); }
			set { this.SetTargetSnapType(ESnapType.Edge, value); }
		}

		public bool TargetEdgeMidpoint
		{
			get { return this.IsSet(targetSnapTypes, ESnapType.EdgeMidpoint); }
			set { this.SetTargetSnapType(ESnapType.EdgeMidpoint, value); }
		}

		public bool TargetTriangle
		{
			get { return this.IsSet(targetSnapTypes, ESnapType.Triangle); }
			set { this.SetTargetSnapType(ESnapType.Triangle, value); }
		}

        public bool TargetGridPlane
        {
            get { return this.IsSet(targetSnapTypes, ESnapType.TargetGridPlane); }
            set { this.SetTargetSnapType(ESnapType.TargetGridPlane, value); }
        }

		public bool UseAxisConstraints
		{
			get { return this.useAxisConstraintsForSnapping; }
			set
			{
				this.useAxisConstraintsForSnapping = value;
				this.WriteEngineState();
			}
		}

		private void OnEngineControlConnectionChanged(object sender, PropertyChangedEventArgs e)
		{
			// Disables the whole view while disconnected; on reconnect the local values are
			// written so the engine matches the checkboxes.
			this.Enabled = this.engines.ActiveEngine.Connection.IsConnected;
			this.WriteEngineState();
		}

		private void OnEngineControlSnappingPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Setting engine properties in WriteEngineState raises these notifications. Without
			// this check, writing target first would trigger a reread before source was written,
			// and the old engine source mask would overwrite the local one.
			if(!this.writing)
			{
				this.ReadEngineState();
			}
		}

		#region Internal implementation
		private bool writing;
		private uint sourceSnapTypes;
		private uint targetSnapTypes;
		private bool useAxisConstraintsForSnapping;

		private readonly EngineControllerList engines;

		private bool IsSet(uint flags, ESnapType flag)
		{
			// A flag counts as set only when all its bits are present, e.g. flags 0b0110 and flag
			// 0b0010 give 0b0010, so true.
			return (flags & (uint)flag) == (uint)flag;
		}

		private void SetSourceSnapType(ESnapType snapType, bool value)
		{
            // Source flags of 256 or more only log a warning and leave the mask unchanged; the
            // current state is still written below.
            if ((uint)snapType >= 256)
            {
                TraceSink.TraceWarning("Editor", string.Format("Property SnapSettingsView.SetSourceSnapType used with invalid type '{0}'", snapType.ToString()));
            }
			else if(value)
			{
				this.sourceSnapTypes = this.sourceSnapTypes | (uint)snapType;
			}
			else
			{
				// The inverted flag keeps every other bit, e.g. mask 0b0111 cleared of 0b0010
				// gives 0b0101.
				this.sourceSnapTypes = this.sourceSnapTypes & ~(uint)snapType;
			}
			this.WriteEngineState();
		}

		private void SetTargetSnapType(ESnapType snapType, bool value)
		{
            // Target flags have no range check, unlike source flags.
            if (value)
			{
				this.targetSnapTypes = this.targetSnapTypes | (uint)snapType;			
			}
			else
			{
				this.targetSnapTypes = this.targetSnapTypes & ~(uint)snapType;
			}
			this.WriteEngineState();
		}

		private void WriteEngineState()
		{
			if(this.engines.ActiveEngine.Connection.IsConnected)
			{
				this.writing = true;
				// The finally resets the flag even if an assignment throws, so later engine
				// notifications are not ignored for good.
				try
				{
					this.engines.Snapping.TargetSnapTypes = this.targetSnapTypes;
					this.engines.Snapping.SourceSnapTypes = this.sourceSnapTypes;
					this.engines.Snapping.UseAxisConstraintsForSnapping = this.useAxisConstraintsForSnapping;
				}
				finally
				{
					this.writing = false;
				}
			}
		}

		private void ReadEngineState()
		{
			if(this.engines.ActiveEngine.Connection.IsConnected)
			{
				this.targetSnapTypes = this.engines.Snapping.TargetSnapTypes;
				this.sourceSnapTypes = this.engines.Snapping.SourceSnapTypes;
				this.useAxisConstraintsForSnapping = this.engines.Snapping.UseAxisConstraintsForSnapping;

				// The masks were set through fields, not properties, so the bindings are told to
				// reread every property; false means the property set itself is unchanged.
				this.snapSettingsViewBindingSource.ResetBindings(false);
			}
		}
		#endregion
	}
}
