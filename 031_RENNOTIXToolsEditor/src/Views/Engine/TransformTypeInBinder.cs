/*
 * Two editor UI helpers for an engine view. A borderless popup form holds a track bar that maps
 * the editor time of day, in hours from 0 to 24, onto 288 steps and writes user changes back to
 * the engine. The form hides itself when it loses activation or when the track bar's mouse capture
 * changes. The binder exposes X, Y and Z type-in strings and an offset mode for a transform. It
 * caches values pushed by the active engine, forwards parsed edits to that engine, and raises
 * PropertyChanged when the selection, edit mode, scene or entity interfaces change.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using Aga.Controls.Tree.NodeControls;

using RENNOTIX.Base.Model.Progress;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.Editor.Favorites;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Services;
using RENNOTIX.Tools.Editor.Views.Engine;
using RENNOTIX.Tools.Editor.Workspace;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.UserDialog;
using RENNOTIX.ToolsBase.BugDatabase;
using RENNOTIX.ToolsBase.Controls;
using RENNOTIX.ToolsBase.Docking;
using RENNOTIX.ToolsBase.Model.ConsoleAutomation;
using RENNOTIX.ToolsBase.Model.Engine;
using RENNOTIX.ToolsBase.Model.EngineInterface;

using TreeNodeAdv = Aga.Controls.Tree.TreeNodeAdv;

namespace RENNOTIX.Tools.Editor.Views.Engine
{
    internal class TimeOfDayTrack : System.Windows.Forms.Form
    {
        /// <summary>
        /// 288 steps per day is one step per 5 minutes, since 24 × 60 / 288 = 5.
        /// </summary>
        private const int TICKS_PERDAY = 288;
        /// <summary>
        /// The highest track bar value is 287, which is 23:55. A value of 288 would mean 24:00, the
        /// same position as 0.
        /// </summary>
        private const int TICKS_CAPPED = TICKS_PERDAY - 1;

        private System.ComponentModel.IContainer components;
        private TrackBar trackBar;

        private EngineView engineView;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Designer generated code

        /// <summary>
        ///  Required method for Designer support - do not modify
        ///  the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.trackBar = new System.Windows.Forms.TrackBar();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar)).BeginInit();
            this.SuspendLayout();
            // 
            // trackBar
            // 
            this.trackBar.AutoSize = false;
            this.trackBar.Location = new System.Drawing.Point(0, 1);
            this.trackBar.Maximum = 80;
            this.trackBar.Minimum = 0;
            this.trackBar.Name = "trackBar";
            this.trackBar.Size = new System.Drawing.Size(200, 27);
            this.trackBar.TabIndex = 0;
            this.trackBar.TickStyle = System.Windows.Forms.TickStyle.None;
            this.trackBar.Value = 1;
            this.trackBar.MouseCaptureChanged += new System.EventHandler(this.trackBar_MouseCaptureChanged);
            this.trackBar.ValueChanged += new System.EventHandler(this.trackBar_ValueChanged);
            // 
            // TimeOfDayTrack
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(199, 27);
            this.ControlBox = false;
            this.Controls.Add(this.trackBar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "TimeOfDayTrack";
            this.ShowInTaskbar = false;
            this.Text = "TimeOfDayTrack";
            this.Deactivate += new System.EventHandler(this.TimeOfDayTrack_Deactivate);
            ((System.ComponentModel.ISupportInitialize)(this.trackBar)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Set by a using scope in UpdateTrackbar and tested in trackBar_ValueChanged. While it is
        /// set, a programmatic update of the bar is not written back to the engine as if the user
        /// had moved it.
        /// </summary>
        private readonly RENNOTIX.Tools.G2Utility.ScopeFlag updating = new ScopeFlag();

        public TimeOfDayTrack(EngineView engineView)
        {
            InitializeComponent();
            this.engineView = engineView;
            trackBar.Minimum = 0;
            // Replaces the designer's maximum of 80 so the bar covers the whole day.
            trackBar.Maximum = TICKS_CAPPED;
            // The form starts hidden. The code that owns it positions and shows it.
            Visible = false;
        }

        public void UpdateTrackbar()
        {
            using (updating.Set())
            {
                // Converts hours to steps. For example, 13.5 / 24 × 288 = 162. A time of 23.99
                // rounds to 288, which the next line clamps.
                int time = (int)(Math.Round(engineView.Engines.EditorTimeOfDay / 24f * TICKS_PERDAY));
                // Clamping keeps the assignment inside 0..287, because TrackBar.Value throws on a
                // value outside its range.
                trackBar.Value = Math.Min(Math.Max(time, trackBar.Minimum), trackBar.Maximum);
            }
        }

        private void trackBar_ValueChanged(object sender, EventArgs e)
        {
            if (updating) { return; }
            // Marshals the call onto the form's UI thread, then runs this same handler again
            // there.
            if (InvokeRequired)
            {
                BeginInvoke(new G2Utility.GenericDelegates.VoidFunc<object, EventArgs>(trackBar_ValueChanged), sender, e);
                return;
            }
            // Converts steps back to hours. For example, 162 / 288 × 24 = 13.5.
            engineView.Engines.EditorTimeOfDay = ((float)trackBar.Value) / TICKS_PERDAY * 24f;
        }

        private void trackBar_MouseCaptureChanged(object sender, EventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new G2Utility.GenericDelegates.VoidFunc<object, EventArgs>(trackBar_MouseCaptureChanged), sender, e);
                return;
            }

            // Hides the popup once the drag ends and the track bar releases mouse capture.
            Visible = false;
        }

        private void TimeOfDayTrack_Deactivate(object sender, EventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new G2Utility.GenericDelegates.VoidFunc<object, EventArgs>(TimeOfDayTrack_Deactivate), sender, e);
                return;
            }

            // Clicking anywhere outside the popup deactivates it, so it closes.
            Visible = false;
        }
    }

    internal class TransformTypeInBinder : INotifyPropertyChanged
    {
        private ToolStripButton m_offsetButton;
        private bool offsetMode = false;
        private Vector3 values = new Vector3(0.0f, 0.0f, 0.0f);
        /// <summary>
        /// Starts as true, so the three text properties stay empty until the engine first reports
        /// values.
        /// </summary>
        private bool indeterminate = true;
        private Scene scene;
        private EngineControllerList enginesControl;

        public TransformTypeInBinder(EngineControllerList enginesControl, ToolStripButton offsetButton)
        {
            m_offsetButton = offsetButton;
            this.enginesControl = enginesControl;

            enginesControl.ActiveEngine.EditModeChanged += OnEngineControlEditModeChanged;
            enginesControl.ActiveEngine.SetTypeInOffsetCalled += OnSetTypeInOffsetCalled;
            enginesControl.ActiveEngine.SetTypeInValuesCalled += OnSetTypeInValuesCalled;
            Singleton<RENNOTIX.Tools.Selection.SelectionManager>.Instance.GetMainSelectionContext().SelectionChanged += OnSelectionChanged;
        }

        /// <summary>
        /// Handler for values pushed by the engine. Only the cache changes here. Bound controls
        /// then re-read all three strings.
        /// </summary>
        void OnSetTypeInValuesCalled(bool indeterminate, Vector3 values)
        {
            this.indeterminate = indeterminate;
            this.values = values;
            RefreshValues();
        }

        /// <summary>
        /// Handler for an offset change reported by the engine. It updates the button and notifies
        /// bindings but does not call SetTypeInOffset, so the engine's change is not sent back to
        /// it.
        /// </summary>
        void OnSetTypeInOffsetCalled(bool offset)
        {
            offsetMode = offset;
            m_offsetButton.Checked = offset;
            RaisePropertyChanged("OffsetMode");
        }

        public void Unregister()
        {
            enginesControl.ActiveEngine.EditModeChanged -= OnEngineControlEditModeChanged;
            enginesControl.ActiveEngine.SetTypeInOffsetCalled -= OnSetTypeInOffsetCalled;
            enginesControl.ActiveEngine.SetTypeInValuesCalled -= OnSetTypeInValuesCalled;
            Singleton<RENNOTIX.Tools.Selection.SelectionManager>.Instance.GetMainSelectionContext().SelectionChanged -= OnSelectionChanged;
        }

        public bool OffsetMode
        {
            get { return offsetMode; }
            set
            {
                offsetMode = value;
                m_offsetButton.Checked = value;
                // Unlike the engine callback, this setter raises no PropertyChanged. It only
                // pushes the mode to the engine.
                enginesControl.ActiveEngine.SetTypeInOffset(OffsetMode);
            }
        }

        public string XValueString
        {
            get
            {
                // "F" gives fixed-point text with the culture's default number of decimals, for
                // example 1.5 becomes "1.50".
                if (Indeterminate) return string.Empty;
                return values.x.ToString("F");
            }
            set
            {
                // A rejected modification leaves the cached values untouched, so a refresh shows
                // the old number again.
                if (TryEnsureModifiable() == false) return;
                float fval;
                // Axis 0 is x. Text that fails to parse is silently ignored. Local values do not
                // change here. The display updates only when the engine answers through
                // SetTypeInValuesCalled.
                if (float.TryParse(value, out fval)) enginesControl.ActiveEngine.SetTypeInValue(0, fval);
            }
        }

        public string YValueString
        {
            get
            {
                if (Indeterminate) return "";
                return values.y.ToString("F");
            }
            set
            {
                if (TryEnsureModifiable() == false) return;
                float fval;
                if (float.TryParse(value, out fval)) enginesControl.ActiveEngine.SetTypeInValue(1, fval);
            }
        }

        public string ZValueString
        {
            get
            {
                if (Indeterminate) return "";
                return values.z.ToString("F");
            }
            set
            {
                if (TryEnsureModifiable() == false) return;
                float fval;
                if (float.TryParse(value, out fval)) enginesControl.ActiveEngine.SetTypeInValue(2, fval);
            }
        }

        public bool Indeterminate
        {
            get { return indeterminate; }
        }

        public bool Modifiable
        {
            get
            {
                // type-in may only be allowed while engine is in Translate or Rotate mode
                if (enginesControl.ActiveEngine.EditMode != EditMode.Move && enginesControl.ActiveEngine.EditMode != EditMode.Rotate) return false;
                
                // type-in may only be possible if entity selected
                if (Singleton<RENNOTIX.Tools.Selection.SelectionManager>.Instance.GetMainSelection<Entity>().IsNullOrEmpty()) return false;

                // only allow on spatial things!
                foreach (var e in Singleton<RENNOTIX.Tools.Selection.SelectionManager>.Instance.GetMainSelection<Entity>())
                {
                    // A single non-spatial entity in the selection disables type-in, so every
                    // selected entity must be spatial.
                    if (!e.IsSpatial) return false;
                }

                // type-in may only be available if at least one spatial entity is selected
                return true;
            }
        }

        /// <summary>
        /// Write-only. It moves the EntityInterfaceChanged subscription from the old scene to the
        /// new one. A null scene makes TryEnsureModifiable reject every edit.
        /// </summary>
        internal Scene Scene
        {
            set
            {
                if (scene != null)
                {
                    scene.EntityInterfaceChanged -= OnEntityInterfaceChanged;
                }
                scene = value;
                if (scene != null)
                {
                    scene.EntityInterfaceChanged += OnEntityInterfaceChanged;
                }
                RefreshValues();
                RaisePropertyChanged("Modifiable");
            }
        }

        private void RefreshValues()
        {
            RaisePropertyChanged("XValueString");
            RaisePropertyChanged("YValueString");
            RaisePropertyChanged("ZValueString");
        }

        /// <summary>
        /// Raised only when the changed entity belongs to the main selection, because only those
        /// entities affect Modifiable.
        /// </summary>
        private void OnEntityInterfaceChanged(Entity entity)
        {
            if (Singleton<RENNOTIX.Tools.Selection.SelectionManager>.Instance.GetMainSelection<Entity>().Contains(entity))
            {
                RaisePropertyChanged("Modifiable");
            }
        }

        private void OnSelectionChanged(IEnumerable<Type> changedSelectionTypes)
        {
            // Selection changes that do not involve entities cannot change Modifiable.
            if (!changedSelectionTypes.Contains(typeof(Entity)))
            {
                return;
            }

            RaisePropertyChanged("Modifiable"); 
        }

        private void OnEngineControlEditModeChanged()
        {
            RaisePropertyChanged("Modifiable");
            // Notifies Indeterminate so bound controls re-read it after the mode switch.
            RaisePropertyChanged("Indeterminate");
        }

        private bool TryEnsureModifiable()
        {
            // Without a scene no edit is allowed, and the call returns before the workspace is
            // touched.
            if (scene == null) return false;

            Workspace.Workspace workspace = DisposableSingleton<Workspace.Workspace>.Instance;
            G2Debug.Assert(workspace != null && workspace.CurrentDocument != null && scene != null);

            var entities = EntityConstraints.SelectedEntities;
            // The constraint from the selected entities passes through the current document's
            // TryEnsureModifiable. Only the IsAllowed result of that call decides whether the edit
            // proceeds.
            var constraint = EntityConstraints.CheckChangeEntitiesConstraint(entities);
            constraint = workspace.CurrentDocument.TryEnsureModifiable(constraint);
            return constraint.IsAllowed;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string info)
        {
            // Copying the delegate to a local first keeps a handler removed on another thread from
            // causing a null call between the check and the invoke.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(info));
        }
    }
}
