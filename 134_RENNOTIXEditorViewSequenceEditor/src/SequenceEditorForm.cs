/*
 * Hosts the sequence editor as a dockable tool window, split into a sequence list on the left and
 * the sequence editor view on the right. The constructor builds the layout, then creates both
 * views and links them, so the list is told about each new current sequence whenever the editor
 * view switches. LoadSettings reads, and SaveSettings writes, the splitter position, the sound
 * export directory and the editing time unit under one key prefix. The loaded splitter position is
 * held back until the window first becomes visible.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using RENNOTIX.Editor.Services;
using RENNOTIX.ToolsBase.Docking;
using RENNOTIX.Tools.SequenceEditorControl;
using System.IO;
using System.ComponentModel;

namespace RENNOTIX.Editor.View.SequenceEditor
{
    /// <summary>
    /// The form for the sequence editor window.
    /// </summary>
    class SequenceEditorForm : DockWindow
    {
        /// <summary>
        /// Joined with each id below to form the user settings keys.
        /// </summary>
        private const string SEQUENCE_EDITOR_SETTINGS_ID_PREFIX = "SequenceEditor.";
        private const string VERTICAL_SPLITTER_SETTINGS_ID = "VerticalSplitter";
        private const string SOUNDEXPORT_DIRECTORY_SETTINGS_ID = "SoundExportDirectory";
        private const string EDITING_TIMEUNIT_SETTING_ID = "EditingTimeUnit";

        private IContainer components = null;
        private System.Windows.Forms.SplitContainer splitContainer1;

        /// <summary>
        /// Holds a loaded splitter position until the window is visible; null when nothing is
        /// pending.
        /// </summary>
        private DeferredSplitterSettings deferredSplitterSettings;

        private SequenceEditorView sequenceView;
        private SequenceListView sequenceList;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if( components != null )
                {
                    components.Dispose();
                }

                // Detaches from the view's event before the references are dropped.
                sequenceView.CurrentSequenceChanged -= SequenceView_CurrentSequenceChanged;
                sequenceView = null;
                sequenceList = null;
            }

            base.Dispose( disposing );
        }

        /// <summary>
        /// The splitter fills the form, and its fixed Panel1 keeps its width when the window is
        /// resized.
        /// </summary>
        private void InitializeComponent()
        {
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Size = new System.Drawing.Size(936, 320);
            this.splitContainer1.SplitterDistance = 260;
            this.splitContainer1.TabIndex = 0;
            // 
            // SequenceEditorForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.splitContainer1);
            this.MinimumSize = new System.Drawing.Size(400, 300);
            this.Name = "SequenceEditorForm";
            this.Size = new System.Drawing.Size(936, 345);
            this.Tag = "Help: Sequence Editor ; Sequence ; Track ; CameraTrack ; EntityPropertyTrack ; EventTrack ; TrajectoryTrack";
            this.Text = "Sequence Editor";
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        public SequenceEditorForm()
        {
            InitializeComponent();
            CreateViews();
        }

        private void CreateViews()
        {
            sequenceView = new SequenceEditorView();
            sequenceView.CurrentSequenceChanged += SequenceView_CurrentSequenceChanged;
            sequenceList = new SequenceListView();

            // The editor view goes into Panel2 and the list into the fixed Panel1.
            splitContainer1.Panel2.Controls.Add( sequenceView );
            splitContainer1.Panel1.Controls.Add( sequenceList );

            sequenceView.Dock = DockStyle.Fill;
            sequenceList.Dock = DockStyle.Fill;
        }

        public void LoadSettings( IUserSettings userSettings )
        {
            int verticalSplitterPos;
            // The position is not applied here; it is stored and set on the splitter when the
            // window becomes visible.
            if( userSettings.TryGetSetting( SEQUENCE_EDITOR_SETTINGS_ID_PREFIX + VERTICAL_SPLITTER_SETTINGS_ID, out verticalSplitterPos ) )
            {
                deferredSplitterSettings = new DeferredSplitterSettings() { VerticalSplitterPos = verticalSplitterPos };
            }

            string soundExportDirectory;
            if( userSettings.TryGetSetting( SEQUENCE_EDITOR_SETTINGS_ID_PREFIX + SOUNDEXPORT_DIRECTORY_SETTINGS_ID, out soundExportDirectory ) )
            {
                try
                {
                    // A saved directory is used only if it still exists; an ArgumentException from
                    // the check is ignored, and the player keeps its current directory.
                    if( Directory.Exists( soundExportDirectory ) )
                    {
                        sequenceView.SequencePlayer.SoundDumpingDirectory = soundExportDirectory;
                    }
                }
                catch( ArgumentException )
                { /* Invalid character detected - ignored */ }
            }
            TimeUnit editingTimeUnit;
            if( userSettings.TryGetSetting( SEQUENCE_EDITOR_SETTINGS_ID_PREFIX + EDITING_TIMEUNIT_SETTING_ID, out editingTimeUnit ) )
            {
                sequenceView.SequenceEditor.Time.EditingTimeUnit = editingTimeUnit;
            }
        }

        public void SaveSettings( IUserSettings userSettings )
        {
            userSettings.SetUserSetting(
                SEQUENCE_EDITOR_SETTINGS_ID_PREFIX + VERTICAL_SPLITTER_SETTINGS_ID,
                splitContainer1.SplitterDistance );
            userSettings.SetUserSetting(
                SEQUENCE_EDITOR_SETTINGS_ID_PREFIX + SOUNDEXPORT_DIRECTORY_SETTINGS_ID,
                sequenceView.SequencePlayer.SoundDumpingDirectory );
            userSettings.SetUserSetting(
                SEQUENCE_EDITOR_SETTINGS_ID_PREFIX + EDITING_TIMEUNIT_SETTING_ID,
                sequenceView.SequenceEditor.Time.EditingTimeUnit );
        }

        public override void OnToolWindowVisibleChanged()
        {
            base.OnToolWindowVisibleChanged();
            // The deferred position is applied the first time the window is visible, then cleared
            // so later visibility changes keep the user's current splitter position.
            if( deferredSplitterSettings != null && Visible )
            {
                deferredSplitterSettings.Apply( this );
                deferredSplitterSettings = null;
            }
        }

        public void StopSequencePreview()
        {
            // Sound dumping is stopped before playback itself.
            sequenceView.SequencePlayer.StopSoundDumping();
            sequenceView.SequencePlayer.Stop();
        }

        private void SequenceView_CurrentSequenceChanged()
        {
            // The cast yields null when the current sequence is not a SequenceEntityWrapper, and
            // that null is passed to the list.
            sequenceList.SetCurrentSequenceEntityWrapper( sequenceView.SequenceEditor.Sequence as SequenceEntityWrapper );
        }

        private sealed class DeferredSplitterSettings
        {
            /// <summary>
            /// Settable from outside, but only Apply reads it.
            /// </summary>
            public int VerticalSplitterPos { private get; set; }

            public void Apply( SequenceEditorForm view )
            {
                view.splitContainer1.SplitterDistance = VerticalSplitterPos;
            }
        }
    }
}
