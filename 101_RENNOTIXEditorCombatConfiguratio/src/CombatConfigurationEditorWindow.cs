/*
 * Hosts a dockable editor for a combat configuration. Six weapon grids are each bound in RefreshUI
 * to one weaponConfigurations entry, HandGun at 0 through RPG at 5, and each edits Low, Medium and
 * High weapon data; two picture boxes chart that data. The shared state is combatConfiguration
 * plus two selection indices: a grid's weapon button sets selectedWeaponIndex for the per-weapon
 * chart, the four parameter buttons set selectedWeaponParameterIndex for the cross-weapon chart,
 * and any grid edit repaints both charts. Files are .aicc XML read and written through
 * ResourceDatabase and G2XmlSerializer under a "root" element, and must resolve to the "assembly"
 * protocol. Saving first asks the source control service for a check-out, and Save As afterwards
 * offers to add the new file.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;
using System.Xml;
using RENNOTIX.Tools.Exchange;
using System.Windows.Forms;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.Services;
using RENNOTIX.ToolsBase.Docking;
using RENNOTIX.ToolsBase.Model.PluginServices;

namespace RENNOTIX.Editor.CombatConfigurationEditor
{
	public class CombatConfigurationEditorWindow : DockWindow
	{
		private IContainer components;

		private ToolStrip toolStrip1;

		private ToolStripButton btnToolSaveAs;

		private ToolStripButton btnToolOpen;

		/// <summary>
		/// RefreshUI binds the grids by fixed index: HandGun 0, SlowGun 1, AssaultRifle 2, SMG 3,
		/// Sniper 4, RPG 5. Each grid's WeaponName must also equal the matching entry's
		/// weaponDataLow.Weapon, or WeaponClicked finds no match.
		/// </summary>
		private RENNOTIX.Editor.CombatConfigurationEditorUI.WeaponDataGrid wdgSlowGun;

		private RENNOTIX.Editor.CombatConfigurationEditorUI.WeaponDataGrid wdgAssaultRifle;

		private RENNOTIX.Editor.CombatConfigurationEditorUI.WeaponDataGrid wdgSMG;

		private RENNOTIX.Editor.CombatConfigurationEditorUI.WeaponDataGrid wdgSniper;

		private RENNOTIX.Editor.CombatConfigurationEditorUI.WeaponDataGrid wdgRPG;

		private Label label20;

		private Label label19;

		private PictureBox pbParameter;

		private PictureBox pbWeaponParameters;

		private Button btnShootCooldown;

		private Button btnTimeBetweenBursts;

		private Button btnShootTime;

		private Button btnBurstBulletCount;

		private RENNOTIX.Editor.CombatConfigurationEditorUI.WeaponDataGrid wdgHandGun;

		private PictureBox pictureBox1;

		private Label lbSelectedWeapon;

		private Label lbSelectedParameter;

		private TextBox tbComment;

		private Panel panel1;

		private Panel panel2;

		private NotifyIcon notifyIcon1;

		private ToolStripButton btnToolNew;

		private ToolStripButton btnToolSave;

		private ToolStripSeparator toolStripSeparator2;

		private ToolStripSeparator toolStripSeparator1;

		/// <summary>
		/// The document being edited, replaced wholesale by CreateNew and RequestLoad. Every
		/// handler and paint method reads it directly, so it must hold at least six weapon
		/// configurations before RefreshUI runs.
		/// </summary>
		public CombatConfiguration combatConfiguration;

		/// <summary>
		/// When set, the open and save dialogs start in this folder; RequestLoad and RequestSaveAs
		/// only read it.
		/// </summary>
		public String lastFolder;

		/// <summary>
		/// Full path of the file backing the document, or null for an unsaved one. It is assigned
		/// only through SetCurrentFile, which also toggles the Save button.
		/// </summary>
		public String currentFile;

		/// <summary>
		/// Index into weaponConfigurations plotted by pbWeaponParameters_Paint; -1 blanks that
		/// chart. As an int field it starts at 0, so entry 0 is plotted before any weapon is
		/// clicked.
		/// </summary>
		public int selectedWeaponIndex;

		/// <summary>
		/// Which of the four parameters pbParameter_Paint compares across weapons: 0 burst bullet
		/// count, 1 time between bursts, 2 shoot time, 3 shoot cooldown. It starts at 0.
		/// </summary>
		public int selectedWeaponParameterIndex;

		/// <summary>
		/// Obtained in the constructor and used by both save paths for check-out, and by Save As
		/// for adding the file to source control.
		/// </summary>
		private ISourceControlService sourceControlService;

		#region Windows Form Designer generated code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">True if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(System.Boolean disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Only the toolbar buttons and the comment box get handlers here; the grid events,
		/// parameter buttons and chart Paint handlers are attached in the constructor. The
		/// tbComment handler is attached after its placeholder text is set, so the placeholder
		/// never reaches combatConfiguration, which is still null at this point.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.toolStrip1 = new System.Windows.Forms.ToolStrip();
			this.btnToolNew = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.btnToolOpen = new System.Windows.Forms.ToolStripButton();
			this.btnToolSave = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.btnToolSaveAs = new System.Windows.Forms.ToolStripButton();
			this.wdgHandGun = new RENNOTIX.Editor.CombatConfigurationEditorUI.WeaponDataGrid();
			this.btnBurstBulletCount = new System.Windows.Forms.Button();
			this.btnShootTime = new System.Windows.Forms.Button();
			this.btnTimeBetweenBursts = new System.Windows.Forms.Button();
			this.btnShootCooldown = new System.Windows.Forms.Button();
			this.label19 = new System.Windows.Forms.Label();
			this.label20 = new System.Windows.Forms.Label();
			this.wdgRPG = new RENNOTIX.Editor.CombatConfigurationEditorUI.WeaponDataGrid();
			this.wdgSniper = new RENNOTIX.Editor.CombatConfigurationEditorUI.WeaponDataGrid();
			this.wdgSMG = new RENNOTIX.Editor.CombatConfigurationEditorUI.WeaponDataGrid();
			this.wdgAssaultRifle = new RENNOTIX.Editor.CombatConfigurationEditorUI.WeaponDataGrid();
			this.wdgSlowGun = new RENNOTIX.Editor.CombatConfigurationEditorUI.WeaponDataGrid();
			this.lbSelectedWeapon = new System.Windows.Forms.Label();
			this.lbSelectedParameter = new System.Windows.Forms.Label();
			this.tbComment = new System.Windows.Forms.TextBox();
			this.panel1 = new System.Windows.Forms.Panel();
			this.panel2 = new System.Windows.Forms.Panel();
			this.pbParameter = new System.Windows.Forms.PictureBox();
			this.pbWeaponParameters = new System.Windows.Forms.PictureBox();
			this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.panel1.SuspendLayout();
			this.panel2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pbParameter)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pbWeaponParameters)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// toolStrip1
			// 
			this.toolStrip1.Location = new System.Drawing.Point(0, 0);
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.Size = new System.Drawing.Size(1169, 25);
			this.toolStrip1.TabIndex = 2;
			this.toolStrip1.Text = "toolStrip1";
			this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnToolNew});
			// 
			// btnToolNew
			// 
			this.btnToolNew.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btnToolNew.Image = global::RENNOTIX.Editor.CombatConfigurationEditor.Properties.Resources.NewDocumentHS;
			this.btnToolNew.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnToolNew.Name = "btnToolNew";
			this.btnToolNew.Size = new System.Drawing.Size(23, 22);
			this.btnToolNew.Text = "New Document";
			this.btnToolNew.Click += new System.EventHandler(this.btnToolNew_Click);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
			this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripSeparator2});
			// 
			// btnToolOpen
			// 
			this.btnToolOpen.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btnToolOpen.Image = global::RENNOTIX.Editor.CombatConfigurationEditor.Properties.Resources.openHS;
			this.btnToolOpen.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnToolOpen.Name = "btnToolOpen";
			this.btnToolOpen.Size = new System.Drawing.Size(23, 22);
			this.btnToolOpen.Text = "Open";
			this.btnToolOpen.Click += new System.EventHandler(this.btnToolOpen_Click);
			this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnToolOpen});
			// 
			// btnToolSave
			// 
			this.btnToolSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btnToolSave.Image = global::RENNOTIX.Editor.CombatConfigurationEditor.Properties.Resources.disk_nice;
			this.btnToolSave.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnToolSave.Name = "btnToolSave";
			this.btnToolSave.Size = new System.Drawing.Size(23, 22);
			this.btnToolSave.Text = "Save Current File";
			this.btnToolSave.Click += new System.EventHandler(this.btnToolSave_Click);
			this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnToolSave});
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
			this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripSeparator1});
			// 
			// btnToolSaveAs
			// 
			this.btnToolSaveAs.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btnToolSaveAs.Image = global::RENNOTIX.Editor.CombatConfigurationEditor.Properties.Resources.disk_nice;
			this.btnToolSaveAs.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnToolSaveAs.Name = "btnToolSaveAs";
			this.btnToolSaveAs.Size = new System.Drawing.Size(23, 22);
			this.btnToolSaveAs.Text = "Save As...";
			this.btnToolSaveAs.Click += new System.EventHandler(this.btnToolSaveAs_Click);
			this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnToolSaveAs});
			// 
			// wdgHandGun
			// 
			this.wdgHandGun.Location = new System.Drawing.Point(3, 3);
			this.wdgHandGun.Name = "wdgHandGun";
			this.wdgHandGun.Size = new System.Drawing.Size(665, 94);
			this.wdgHandGun.TabIndex = 4;
			this.wdgHandGun.TabStop = false;
			this.wdgHandGun.WeaponName = "HandGun";
			// 
			// btnBurstBulletCount
			// 
			this.btnBurstBulletCount.Location = new System.Drawing.Point(136, 28);
			this.btnBurstBulletCount.Name = "btnBurstBulletCount";
			this.btnBurstBulletCount.Size = new System.Drawing.Size(120, 21);
			this.btnBurstBulletCount.TabIndex = 0;
			this.btnBurstBulletCount.Text = "Burst Bullet Count";
			this.btnBurstBulletCount.UseVisualStyleBackColor = true;
			// 
			// btnShootTime
			// 
			this.btnShootTime.Location = new System.Drawing.Point(388, 28);
			this.btnShootTime.Name = "btnShootTime";
			this.btnShootTime.Size = new System.Drawing.Size(120, 21);
			this.btnShootTime.TabIndex = 2;
			this.btnShootTime.Text = "Shoot Time";
			this.btnShootTime.UseVisualStyleBackColor = true;
			// 
			// btnTimeBetweenBursts
			// 
			this.btnTimeBetweenBursts.Location = new System.Drawing.Point(262, 28);
			this.btnTimeBetweenBursts.Name = "btnTimeBetweenBursts";
			this.btnTimeBetweenBursts.Size = new System.Drawing.Size(120, 21);
			this.btnTimeBetweenBursts.TabIndex = 1;
			this.btnTimeBetweenBursts.Text = "Time Between Bursts";
			this.btnTimeBetweenBursts.UseVisualStyleBackColor = true;
			// 
			// btnShootCooldown
			// 
			this.btnShootCooldown.Location = new System.Drawing.Point(514, 28);
			this.btnShootCooldown.Name = "btnShootCooldown";
			this.btnShootCooldown.Size = new System.Drawing.Size(120, 21);
			this.btnShootCooldown.TabIndex = 3;
			this.btnShootCooldown.Text = "Shoot Cooldown";
			this.btnShootCooldown.UseVisualStyleBackColor = true;
			// 
			// label19
			// 
			this.label19.AutoSize = true;
			this.label19.Location = new System.Drawing.Point(3, 4);
			this.label19.Name = "label19";
			this.label19.Size = new System.Drawing.Size(93, 13);
			this.label19.TabIndex = 104;
			this.label19.Text = "Selected weapon:";
			// 
			// label20
			// 
			this.label20.AutoSize = true;
			this.label20.Location = new System.Drawing.Point(3, 304);
			this.label20.Name = "label20";
			this.label20.Size = new System.Drawing.Size(102, 13);
			this.label20.TabIndex = 105;
			this.label20.Text = "Selected parameter:";
			// 
			// wdgRPG
			// 
			this.wdgRPG.Location = new System.Drawing.Point(3, 503);
			this.wdgRPG.Name = "wdgRPG";
			this.wdgRPG.Size = new System.Drawing.Size(665, 94);
			this.wdgRPG.TabIndex = 9;
			this.wdgRPG.TabStop = false;
			this.wdgRPG.WeaponName = "RPG";
			// 
			// wdgSniper
			// 
			this.wdgSniper.Location = new System.Drawing.Point(3, 403);
			this.wdgSniper.Name = "wdgSniper";
			this.wdgSniper.Size = new System.Drawing.Size(665, 94);
			this.wdgSniper.TabIndex = 8;
			this.wdgSniper.TabStop = false;
			this.wdgSniper.WeaponName = "Sniper";
			// 
			// wdgSMG
			// 
			this.wdgSMG.Location = new System.Drawing.Point(3, 303);
			this.wdgSMG.Name = "wdgSMG";
			this.wdgSMG.Size = new System.Drawing.Size(665, 94);
			this.wdgSMG.TabIndex = 7;
			this.wdgSMG.TabStop = false;
			this.wdgSMG.WeaponName = "SMG";
			// 
			// wdgAssaultRifle
			// 
			this.wdgAssaultRifle.Location = new System.Drawing.Point(3, 203);
			this.wdgAssaultRifle.Name = "wdgAssaultRifle";
			this.wdgAssaultRifle.Size = new System.Drawing.Size(665, 94);
			this.wdgAssaultRifle.TabIndex = 6;
			this.wdgAssaultRifle.TabStop = false;
			this.wdgAssaultRifle.WeaponName = "AssaultRifle";
			// 
			// wdgSlowGun
			// 
			this.wdgSlowGun.Location = new System.Drawing.Point(3, 103);
			this.wdgSlowGun.Name = "wdgSlowGun";
			this.wdgSlowGun.Size = new System.Drawing.Size(665, 94);
			this.wdgSlowGun.TabIndex = 5;
			this.wdgSlowGun.TabStop = false;
			this.wdgSlowGun.WeaponName = "SlowGun";
			// 
			// lbSelectedWeapon
			// 
			this.lbSelectedWeapon.AutoSize = true;
			this.lbSelectedWeapon.Location = new System.Drawing.Point(102, 4);
			this.lbSelectedWeapon.Name = "lbSelectedWeapon";
			this.lbSelectedWeapon.Size = new System.Drawing.Size(43, 13);
			this.lbSelectedWeapon.TabIndex = 106;
			this.lbSelectedWeapon.Text = "<none>";
			// 
			// lbSelectedParameter
			// 
			this.lbSelectedParameter.AutoSize = true;
			this.lbSelectedParameter.Location = new System.Drawing.Point(111, 304);
			this.lbSelectedParameter.Name = "lbSelectedParameter";
			this.lbSelectedParameter.Size = new System.Drawing.Size(43, 13);
			this.lbSelectedParameter.TabIndex = 107;
			this.lbSelectedParameter.Text = "<none>";
			// 
			// tbComment
			// 
			this.tbComment.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.tbComment.Location = new System.Drawing.Point(4, 774);
			this.tbComment.Multiline = true;
			this.tbComment.Name = "tbComment";
			this.tbComment.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.tbComment.Size = new System.Drawing.Size(1159, 86);
			this.tbComment.TabIndex = 108;
			this.tbComment.Text = "Comments go here...";
			this.tbComment.TextChanged += new System.EventHandler(this.tbComment_TextChanged);
			// 
			// panel1
			// 
			this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
			this.panel1.AutoScroll = true;
			this.panel1.Controls.Add(this.wdgHandGun);
			this.panel1.Controls.Add(this.wdgRPG);
			this.panel1.Controls.Add(this.wdgSlowGun);
			this.panel1.Controls.Add(this.wdgSniper);
			this.panel1.Controls.Add(this.wdgSMG);
			this.panel1.Controls.Add(this.wdgAssaultRifle);
			this.panel1.Location = new System.Drawing.Point(4, 52);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(690, 598);
			this.panel1.TabIndex = 109;
			// 
			// panel2
			// 
			this.panel2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
			this.panel2.AutoScroll = true;
			this.panel2.Controls.Add(this.label19);
			this.panel2.Controls.Add(this.lbSelectedParameter);
			this.panel2.Controls.Add(this.pbParameter);
			this.panel2.Controls.Add(this.pbWeaponParameters);
			this.panel2.Controls.Add(this.label20);
			this.panel2.Controls.Add(this.lbSelectedWeapon);
			this.panel2.Location = new System.Drawing.Point(700, 52);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(466, 597);
			this.panel2.TabIndex = 110;
			// 
			// pbParameter
			// 
			this.pbParameter.Location = new System.Drawing.Point(6, 320);
			this.pbParameter.Name = "pbParameter";
			this.pbParameter.Size = new System.Drawing.Size(436, 274);
			this.pbParameter.TabIndex = 103;
			this.pbParameter.TabStop = false;
			// 
			// pbWeaponParameters
			// 
			this.pbWeaponParameters.Location = new System.Drawing.Point(6, 20);
			this.pbWeaponParameters.Name = "pbWeaponParameters";
			this.pbWeaponParameters.Size = new System.Drawing.Size(436, 273);
			this.pbWeaponParameters.TabIndex = 102;
			this.pbWeaponParameters.TabStop = false;
			// 
			// notifyIcon1
			// 
			this.notifyIcon1.Text = "notifyIcon1";
			this.notifyIcon1.Visible = true;
			// 
			// pictureBox1
			// 
			this.pictureBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.pictureBox1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pictureBox1.Image = global::RENNOTIX.Editor.CombatConfigurationEditor.Properties.Resources.combatconfigurationparameter;
			this.pictureBox1.Location = new System.Drawing.Point(4, 656);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(1159, 112);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.pictureBox1.TabIndex = 101;
			this.pictureBox1.TabStop = false;
			// 
			// CombatConfigurationEditorWindow
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.tbComment);
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this.toolStrip1);
			this.Controls.Add(this.btnBurstBulletCount);
			this.Controls.Add(this.btnShootTime);
			this.Controls.Add(this.btnTimeBetweenBursts);
			this.Controls.Add(this.btnShootCooldown);
			this.Name = "CombatConfigurationEditorWindow";
			this.Size = new System.Drawing.Size(1169, 865);
			this.Text = "CombatConfigurationEditor";
			this.panel1.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.panel2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pbParameter)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pbWeaponParameters)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		/// <summary>
		/// InitializeComponent must run first because every subscription below references controls
		/// it creates. CreateNew runs last so that combatConfiguration exists before any grid or
		/// chart reads it.
		/// </summary>
		public CombatConfigurationEditorWindow(IServiceManager inManager)
		{
			InitializeComponent();
			
			sourceControlService = inManager.GetServiceInstance<ISourceControlService>();
			
			// All six grids share one handler, which identifies the grid from the sender.
			wdgHandGun.WeaponButtonClick += new RENNOTIX.Editor.CombatConfigurationEditorUI.WeaponDataGrid.WeaponButtonClickedEventHandler(this.WeaponClicked);
			wdgSlowGun.WeaponButtonClick += new RENNOTIX.Editor.CombatConfigurationEditorUI.WeaponDataGrid.WeaponButtonClickedEventHandler(this.WeaponClicked);
			wdgAssaultRifle.WeaponButtonClick += new RENNOTIX.Editor.CombatConfigurationEditorUI.WeaponDataGrid.WeaponButtonClickedEventHandler(this.WeaponClicked);
			wdgSMG.WeaponButtonClick += new RENNOTIX.Editor.CombatConfigurationEditorUI.WeaponDataGrid.WeaponButtonClickedEventHandler(this.WeaponClicked);
			wdgSniper.WeaponButtonClick += new RENNOTIX.Editor.CombatConfigurationEditorUI.WeaponDataGrid.WeaponButtonClickedEventHandler(this.WeaponClicked);
			wdgRPG.WeaponButtonClick += new RENNOTIX.Editor.CombatConfigurationEditorUI.WeaponDataGrid.WeaponButtonClickedEventHandler(this.WeaponClicked);

			// Any edit in any grid repaints both charts, since both can show every weapon's data.
			wdgHandGun.DataChanged += new RENNOTIX.Editor.CombatConfigurationEditorUI.WeaponDataGrid.DataChangedEventHandler(this.DataChanged);
			wdgSlowGun.DataChanged += new RENNOTIX.Editor.CombatConfigurationEditorUI.WeaponDataGrid.DataChangedEventHandler(this.DataChanged);
			wdgAssaultRifle.DataChanged += new RENNOTIX.Editor.CombatConfigurationEditorUI.WeaponDataGrid.DataChangedEventHandler(this.DataChanged);
			wdgSMG.DataChanged += new RENNOTIX.Editor.CombatConfigurationEditorUI.WeaponDataGrid.DataChangedEventHandler(this.DataChanged);
			wdgSniper.DataChanged += new RENNOTIX.Editor.CombatConfigurationEditorUI.WeaponDataGrid.DataChangedEventHandler(this.DataChanged);
			wdgRPG.DataChanged += new RENNOTIX.Editor.CombatConfigurationEditorUI.WeaponDataGrid.DataChangedEventHandler(this.DataChanged);

			// All four buttons share ParameterClicked, which maps the sender to a parameter index.
			btnBurstBulletCount.Click += new System.EventHandler(this.ParameterClicked);
			btnTimeBetweenBursts.Click += new System.EventHandler(this.ParameterClicked);
			btnShootTime.Click += new System.EventHandler(this.ParameterClicked);
			btnShootCooldown.Click += new System.EventHandler(this.ParameterClicked);

			pbWeaponParameters.Paint += new PaintEventHandler(this.pbWeaponParameters_Paint);
			pbParameter.Paint += new PaintEventHandler(this.pbParameter_Paint);

			CreateNew();
		}

		/// <summary>
		/// Clearing the file first disables Save, so a fresh document can only be written through
		/// Save As. Any unsaved edits in the previous configuration are dropped without a prompt
		/// here; only the toolbar button asks for confirmation.
		/// </summary>
		public void CreateNew()
		{
			SetCurrentFile(null);

			combatConfiguration = new CombatConfiguration();

			RefreshUI();
		}

		/// <summary>
		/// Pushes the Low, Medium and High data of entries 0 to 5 into their grids, so a
		/// configuration with fewer than six entries would fail here. RequestLoad checks for this
		/// before calling it.
		/// </summary>
		public void RefreshUI()
		{
			wdgHandGun.SetWeaponData(combatConfiguration.weaponConfigurations[0].weaponDataLow, combatConfiguration.weaponConfigurations[0].weaponDataMedium, combatConfiguration.weaponConfigurations[0].weaponDataHigh);
			wdgSlowGun.SetWeaponData(combatConfiguration.weaponConfigurations[1].weaponDataLow, combatConfiguration.weaponConfigurations[1].weaponDataMedium, combatConfiguration.weaponConfigurations[1].weaponDataHigh);
			wdgAssaultRifle.SetWeaponData(combatConfiguration.weaponConfigurations[2].weaponDataLow, combatConfiguration.weaponConfigurations[2].weaponDataMedium, combatConfiguration.weaponConfigurations[2].weaponDataHigh);
			wdgSMG.SetWeaponData(combatConfiguration.weaponConfigurations[3].weaponDataLow, combatConfiguration.weaponConfigurations[3].weaponDataMedium, combatConfiguration.weaponConfigurations[3].weaponDataHigh);
			wdgSniper.SetWeaponData(combatConfiguration.weaponConfigurations[4].weaponDataLow, combatConfiguration.weaponConfigurations[4].weaponDataMedium, combatConfiguration.weaponConfigurations[4].weaponDataHigh);
			wdgRPG.SetWeaponData(combatConfiguration.weaponConfigurations[5].weaponDataLow, combatConfiguration.weaponConfigurations[5].weaponDataMedium, combatConfiguration.weaponConfigurations[5].weaponDataHigh);

			// Setting the text fires tbComment_TextChanged, which writes the same value back into
			// combatConfiguration.
			tbComment.Text = combatConfiguration.comment;
		}

		/// <summary>
		/// Keeps the comment in the model on every keystroke, so saving needs no separate sync
		/// step.
		/// </summary>
		private void tbComment_TextChanged(object sender, EventArgs e)
		{
			combatConfiguration.comment = tbComment.Text;
		}

		/// <summary>
		/// Invalidating only queues repaints; both Paint handlers reread combatConfiguration when
		/// they run.
		/// </summary>
		public void DataChanged(object sender)
		{
			pbWeaponParameters.Invalidate();
			pbParameter.Invalidate();
		}

		/// <summary>
		/// A sender that is none of the four buttons leaves the index unchanged, but the cast below
		/// would still run. Only pbParameter is repainted, because the per-weapon chart does not
		/// depend on this index.
		/// </summary>
		private void ParameterClicked(object sender, EventArgs e)
		{
			if (sender == btnBurstBulletCount)
				selectedWeaponParameterIndex = 0;
			if (sender == btnTimeBetweenBursts)
				selectedWeaponParameterIndex = 1;
			if (sender == btnShootTime)
				selectedWeaponParameterIndex = 2;
			if (sender == btnShootCooldown)
				selectedWeaponParameterIndex = 3;

			pbParameter.Invalidate();

			lbSelectedParameter.Text = ((Button)sender).Text;
		}

		/// <summary>
		/// The grid is matched to a configuration entry by name, through weaponDataLow.Weapon. The
		/// loop does not break, so with duplicate names the last match wins; with no match the
		/// index stays -1 and the per-weapon chart draws nothing.
		/// </summary>
		public void WeaponClicked(object sender)
		{
			RENNOTIX.Editor.CombatConfigurationEditorUI.WeaponDataGrid wdg = (RENNOTIX.Editor.CombatConfigurationEditorUI.WeaponDataGrid)sender;

			lbSelectedWeapon.Text = wdg.WeaponName;

			selectedWeaponIndex = -1;
			for (int i = 0; i < combatConfiguration.weaponConfigurations.Count; i++)
			{
				if (combatConfiguration.weaponConfigurations[i].weaponDataLow.Weapon == wdg.WeaponName)
				{
					selectedWeaponIndex = i;
				}
			}

			pbWeaponParameters.Invalidate();
		}

		/// <summary>
		/// Passing null marks the document as unsaved and disables the Save button; any path
		/// updates the window title to show the file name.
		/// </summary>
		private void SetCurrentFile(String text)
		{
			currentFile = text;

			this.Text = "Combat Configuration Editor";
			
			if (currentFile != null)
			{
				btnToolSave.Enabled = true;

				this.Text = currentFile + " - Combat Configuration Editor";
			}
			else
			{
				btnToolSave.Enabled = false;
			}
		}

		/// <summary>
		/// Plots the four parameters of one weapon against difficulty, with Low, Medium and High as
		/// the three x positions. For each parameter a hatched pen draws the min values and a 3 px
		/// solid pen draws the max values. All four parameters share one y scale.
		/// </summary>
		public void pbWeaponParameters_Paint(object sender, PaintEventArgs e)
		{
			// Returns before any drawing, axes included, when WeaponClicked found no matching
			// entry.
			if (selectedWeaponIndex < 0)
			{
				return;
			}

			e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

			// Index i colours parameter i; only the first four of the six pens are used in this
			// chart.
			Pen[] HighlightedWeaponPens = {	new Pen(new HatchBrush(System.Drawing.Drawing2D.HatchStyle.SmallCheckerBoard, Color.Red, Color.Transparent)),
											new Pen(new HatchBrush(System.Drawing.Drawing2D.HatchStyle.SmallCheckerBoard, Color.Green, Color.Transparent)),
											new Pen(new HatchBrush(System.Drawing.Drawing2D.HatchStyle.SmallCheckerBoard, Color.Blue, Color.Transparent)),
											new Pen(new HatchBrush(System.Drawing.Drawing2D.HatchStyle.SmallCheckerBoard, Color.Orange, Color.Transparent)),
											new Pen(new HatchBrush(System.Drawing.Drawing2D.HatchStyle.SmallCheckerBoard, Color.Magenta, Color.Transparent)),
											new Pen(new HatchBrush(System.Drawing.Drawing2D.HatchStyle.SmallCheckerBoard, Color.Gray, Color.Transparent))
										 };

			Pen[] LegendWeaponPens = {	new Pen(new SolidBrush(Color.Red), 3.0f),
										new Pen(new SolidBrush(Color.Green), 3.0f),
										new Pen(new SolidBrush(Color.Blue), 3.0f),
										new Pen(new SolidBrush(Color.Orange), 3.0f),
										new Pen(new SolidBrush(Color.Magenta), 3.0f),
										new Pen(new SolidBrush(Color.Gray), 3.0f)
									 };

			// Layout for the 436 by 273 box: xSize = 436 - 40 - 200 = 196 and ySize = 273 - 25 =
			// 248, which is the y of the x axis. yDiff = 248 - 20 = 228 is the plot height, and
			// yMin (5) is used as the tick length. The three x positions are x1 = 41, x2 = 138.5
			// and x3 = 236.
			float xBorderLeft = 25;
			float xBorderRight = 40;
			float legendWidth = 200;
			float xSize = pbWeaponParameters.Size.Width - xBorderRight - legendWidth;
			float ySize = pbWeaponParameters.Size.Height - xBorderLeft;
			float yMin = 5;
			float yMax = 20;
			float yDiff = ySize - yMax;
			float x1 = xBorderRight + 1.0f;
			float x2 = x1 + (xSize - 1.0f) / 2;
			float x3 = x1 + (xSize - 1.0f);
			float y1 = ySize - 1.0f;
			float yRange = yDiff - 1.0f;

			// The range is rounded outward to whole numbers so that tick labels start and end on
			// integers. For example, values from 0.4 to 7.2 give min 0 and max 8.
			float max = (float)Math.Ceiling(combatConfiguration.weaponConfigurations[selectedWeaponIndex].GetHighestValue());
			float min = (float)Math.Floor(combatConfiguration.weaponConfigurations[selectedWeaponIndex].GetLowestValue());
			float diff = max - min;

			// With zero range, such as when every value is the same integer, no curves are drawn,
			// which avoids dividing by zero; the axes and legend are still drawn.
			if (diff > 0)
			{
				float y1min, y2min, y3min, y4min, y5min, y6min;

				// y1min to y3min hold the Low, Medium and High minimums; y4min to y6min hold the
				// maximums.
				y1min = combatConfiguration.weaponConfigurations[selectedWeaponIndex].weaponDataLow.burstBulletCount.min;
				y2min = combatConfiguration.weaponConfigurations[selectedWeaponIndex].weaponDataMedium.burstBulletCount.min;
				y3min = combatConfiguration.weaponConfigurations[selectedWeaponIndex].weaponDataHigh.burstBulletCount.min;

				y4min = combatConfiguration.weaponConfigurations[selectedWeaponIndex].weaponDataLow.burstBulletCount.max;
				y5min = combatConfiguration.weaponConfigurations[selectedWeaponIndex].weaponDataMedium.burstBulletCount.max;
				y6min = combatConfiguration.weaponConfigurations[selectedWeaponIndex].weaponDataHigh.burstBulletCount.max;

				// A value v maps to y1 - (v - min) / diff * yRange. With min 0, max 10 and v 5,
				// that is 247 - 0.5 * 227 = 133.5. Here min lands at 247, one pixel above the
				// axis, and max lands at 20, on the top tick.
				e.Graphics.DrawLine(HighlightedWeaponPens[0], x1, y1 - (float)(y1min - min) / diff * yRange, x2, y1 - (float)(y2min - min) / diff * yRange);
				e.Graphics.DrawLine(HighlightedWeaponPens[0], x2, y1 - (float)(y2min - min) / diff * yRange, x3, y1 - (float)(y3min - min) / diff * yRange);

				e.Graphics.DrawLine(LegendWeaponPens[0], x1, y1 - (float)(y4min - min) / diff * yRange, x2, y1 - (float)(y5min - min) / diff * yRange);
				e.Graphics.DrawLine(LegendWeaponPens[0], x2, y1 - (float)(y5min - min) / diff * yRange, x3, y1 - (float)(y6min - min) / diff * yRange);


				
				y1min = combatConfiguration.weaponConfigurations[selectedWeaponIndex].weaponDataLow.timeBetweenBursts.min;
				y2min = combatConfiguration.weaponConfigurations[selectedWeaponIndex].weaponDataMedium.timeBetweenBursts.min;
				y3min = combatConfiguration.weaponConfigurations[selectedWeaponIndex].weaponDataHigh.timeBetweenBursts.min;

				y4min = combatConfiguration.weaponConfigurations[selectedWeaponIndex].weaponDataLow.timeBetweenBursts.max;
				y5min = combatConfiguration.weaponConfigurations[selectedWeaponIndex].weaponDataMedium.timeBetweenBursts.max;
				y6min = combatConfiguration.weaponConfigurations[selectedWeaponIndex].weaponDataHigh.timeBetweenBursts.max;

				e.Graphics.DrawLine(HighlightedWeaponPens[1], x1, y1 - (float)(y1min - min) / diff * yRange, x2, y1 - (float)(y2min - min) / diff * yRange);
				e.Graphics.DrawLine(HighlightedWeaponPens[1], x2, y1 - (float)(y2min - min) / diff * yRange, x3, y1 - (float)(y3min - min) / diff * yRange);

				e.Graphics.DrawLine(LegendWeaponPens[1], x1, y1 - (float)(y4min - min) / diff * yRange, x2, y1 - (float)(y5min - min) / diff * yRange);
				e.Graphics.DrawLine(LegendWeaponPens[1], x2, y1 - (float)(y5min - min) / diff * yRange, x3, y1 - (float)(y6min - min) / diff * yRange);


				
				y1min = combatConfiguration.weaponConfigurations[selectedWeaponIndex].weaponDataLow.shootTime.min;
				y2min = combatConfiguration.weaponConfigurations[selectedWeaponIndex].weaponDataMedium.shootTime.min;
				y3min = combatConfiguration.weaponConfigurations[selectedWeaponIndex].weaponDataHigh.shootTime.min;

				y4min = combatConfiguration.weaponConfigurations[selectedWeaponIndex].weaponDataLow.shootTime.max;
				y5min = combatConfiguration.weaponConfigurations[selectedWeaponIndex].weaponDataMedium.shootTime.max;
				y6min = combatConfiguration.weaponConfigurations[selectedWeaponIndex].weaponDataHigh.shootTime.max;

				e.Graphics.DrawLine(HighlightedWeaponPens[2], x1, y1 - (float)(y1min - min) / diff * yRange, x2, y1 - (float)(y2min - min) / diff * yRange);
				e.Graphics.DrawLine(HighlightedWeaponPens[2], x2, y1 - (float)(y2min - min) / diff * yRange, x3, y1 - (float)(y3min - min) / diff * yRange);

				e.Graphics.DrawLine(LegendWeaponPens[2], x1, y1 - (float)(y4min - min) / diff * yRange, x2, y1 - (float)(y5min - min) / diff * yRange);
				e.Graphics.DrawLine(LegendWeaponPens[2], x2, y1 - (float)(y5min - min) / diff * yRange, x3, y1 - (float)(y6min - min) / diff * yRange);



				y1min = combatConfiguration.weaponConfigurations[selectedWeaponIndex].weaponDataLow.shootCooldown.min;
				y2min = combatConfiguration.weaponConfigurations[selectedWeaponIndex].weaponDataMedium.shootCooldown.min;
				y3min = combatConfiguration.weaponConfigurations[selectedWeaponIndex].weaponDataHigh.shootCooldown.min;

				y4min = combatConfiguration.weaponConfigurations[selectedWeaponIndex].weaponDataLow.shootCooldown.max;
				y5min = combatConfiguration.weaponConfigurations[selectedWeaponIndex].weaponDataMedium.shootCooldown.max;
				y6min = combatConfiguration.weaponConfigurations[selectedWeaponIndex].weaponDataHigh.shootCooldown.max;

				e.Graphics.DrawLine(HighlightedWeaponPens[3], x1, y1 - (float)(y1min - min) / diff * yRange, x2, y1 - (float)(y2min - min) / diff * yRange);
				e.Graphics.DrawLine(HighlightedWeaponPens[3], x2, y1 - (float)(y2min - min) / diff * yRange, x3, y1 - (float)(y3min - min) / diff * yRange);

				e.Graphics.DrawLine(LegendWeaponPens[3], x1, y1 - (float)(y4min - min) / diff * yRange, x2, y1 - (float)(y5min - min) / diff * yRange);
				e.Graphics.DrawLine(LegendWeaponPens[3], x2, y1 - (float)(y5min - min) / diff * yRange, x3, y1 - (float)(y6min - min) / diff * yRange);
			}

			// Legend rows sit right of the plot at x3 + 20, each 20 px apart starting at yMax +
			// 10. Each text is centred vertically on its sample line by subtracting half its
			// measured height.
			Pen axisPen = new Pen(Color.Black, 1.0f);
			Font axisFont = new Font("Verdana", 8.0f);
			Brush axisBrush = new SolidBrush(Color.Black);

			e.Graphics.DrawLine(LegendWeaponPens[0], x3 + 20, yMax + 10, x3 + 35, yMax + 10);
			e.Graphics.DrawString("Burst Bullet Count", axisFont, axisBrush, x3 + 40, yMax + 10 - e.Graphics.MeasureString("Burst Bullet Count", axisFont).Height / 2);

			e.Graphics.DrawLine(LegendWeaponPens[1], x3 + 20, yMax + 30, x3 + 35, yMax + 30);
			e.Graphics.DrawString("Time Between Bursts", axisFont, axisBrush, x3 + 40, yMax + 30 - e.Graphics.MeasureString("Time Between Bursts", axisFont).Height / 2);

			e.Graphics.DrawLine(LegendWeaponPens[2], x3 + 20, yMax + 50, x3 + 35, yMax + 50);
			e.Graphics.DrawString("Shoot Time", axisFont, axisBrush, x3 + 40, yMax + 50 - e.Graphics.MeasureString("Shoot Time", axisFont).Height / 2);

			e.Graphics.DrawLine(LegendWeaponPens[3], x3 + 20, yMax + 70, x3 + 35, yMax + 70);
			e.Graphics.DrawString("Shoot Cooldown", axisFont, axisBrush, x3 + 40, yMax + 70 - e.Graphics.MeasureString("Shoot Cooldown", axisFont).Height / 2);
			

			// The x axis runs from 5 px left of the y axis to where the legend area begins; the y
			// axis runs from 5 px below the x axis up to yMax.
			e.Graphics.DrawLine(axisPen, xBorderRight - yMin, ySize, pbWeaponParameters.Size.Width - legendWidth, ySize);
			e.Graphics.DrawLine(axisPen, xBorderRight, ySize + yMin, xBorderRight, yMax);

			// Tick marks under the x axis for Medium and High; the y axis itself marks the Low
			// position.
			e.Graphics.DrawLine(axisPen, xBorderRight + xSize / 2, ySize, xBorderRight + xSize / 2, ySize + yMin);
			e.Graphics.DrawLine(axisPen, xBorderRight + xSize    , ySize, xBorderRight + xSize    , ySize + yMin);

			// Each label is centred horizontally on its x position by subtracting half its
			// measured width.
			e.Graphics.DrawString("Low"   , axisFont, axisBrush, xBorderRight - e.Graphics.MeasureString("Low"   , axisFont).Width / 2 , ySize + yMin);
			e.Graphics.DrawString("Medium", axisFont, axisBrush, xBorderRight + xSize / 2 - e.Graphics.MeasureString("Medium", axisFont).Width / 2 , ySize + yMin);
			e.Graphics.DrawString("High"  , axisFont, axisBrush, xBorderRight + xSize - e.Graphics.MeasureString("High"  , axisFont).Width / 2 , ySize + yMin);

			// Five ticks split the range into quarters. With min 0 and max 10 they read 0, 2.5, 5,
			// 7.5 and 10, at y = 248, 191, 134, 77 and 20.
			int tickCount = 5;
			for (int tick = 0; tick < tickCount; tick++)
			{
				y1 = ySize - tick * yDiff / (tickCount - 1);

				float value = min + tick * diff / (tickCount - 1);
				// Clamping keeps float rounding on the last tick from printing a value above max.
				value = Math.Min(value, max);

				e.Graphics.DrawLine(axisPen, xBorderRight - yMin, y1, xBorderRight, y1);

				String s = "" + value;
				SizeF size = e.Graphics.MeasureString(s, axisFont);
				// Labels are right-aligned against the tick's left end and use the default float
				// formatting.
				e.Graphics.DrawString(s, axisFont, axisBrush, xBorderRight - yMin - size.Width, y1 - size.Height / 2);
			}

			// Resetting the smoothing mode leaves the Graphics as it was received.
			e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
		}

		/// <summary>
		/// Plots one parameter, chosen by selectedWeaponParameterIndex, for every weapon against
		/// difficulty. It uses the same layout, scale mapping, min and max pen convention, and tick
		/// scheme as pbWeaponParameters_Paint. Here each pen colour stands for one weapon, and the
		/// legend lists weapon names.
		/// </summary>
		public void pbParameter_Paint(object sender, PaintEventArgs e)
		{
			e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

			Pen[] HighlightedWeaponPens = {	new Pen(new HatchBrush(System.Drawing.Drawing2D.HatchStyle.SmallCheckerBoard, Color.Red, Color.Transparent)),
											new Pen(new HatchBrush(System.Drawing.Drawing2D.HatchStyle.SmallCheckerBoard, Color.Green, Color.Transparent)),
											new Pen(new HatchBrush(System.Drawing.Drawing2D.HatchStyle.SmallCheckerBoard, Color.Blue, Color.Transparent)),
											new Pen(new HatchBrush(System.Drawing.Drawing2D.HatchStyle.SmallCheckerBoard, Color.Orange, Color.Transparent)),
											new Pen(new HatchBrush(System.Drawing.Drawing2D.HatchStyle.SmallCheckerBoard, Color.Magenta, Color.Transparent)),
											new Pen(new HatchBrush(System.Drawing.Drawing2D.HatchStyle.SmallCheckerBoard, Color.Khaki, Color.Transparent))
										 };

			Pen[] LegendWeaponPens = {	new Pen(new SolidBrush(Color.Red), 3.0f),
										new Pen(new SolidBrush(Color.Green), 3.0f),
										new Pen(new SolidBrush(Color.Blue), 3.0f),
										new Pen(new SolidBrush(Color.Orange), 3.0f),
										new Pen(new SolidBrush(Color.Magenta), 3.0f),
										new Pen(new SolidBrush(Color.Khaki), 3.0f)
									 };


			float xBorderLeft = 25;
			float xBorderRight = 40;
			float legendWidth = 200;
			float xSize = pbWeaponParameters.Size.Width - xBorderRight - legendWidth;
			float ySize = pbWeaponParameters.Size.Height - xBorderLeft;
			float yMin = 5;
			float yMax = 20;
			float yDiff = ySize - yMax;
			float x1 = xBorderRight + 1.0f;
			float x2 = x1 + (xSize - 1.0f) / 2;
			float x3 = x1 + (xSize - 1.0f);
			float y1 = ySize - 1.0f;
			float yRange = yDiff - 1.0f;

			// These starting extremes are replaced by the first real values; the scale is then
			// taken over every weapon's Low, Medium and High minimum and maximum.
			float max = -1000000.0f;
			float min = 1000000.0f;

			for (int j = 0; j < combatConfiguration.weaponConfigurations.Count; j++)
			{
				max = Math.Max(max, combatConfiguration.weaponConfigurations[j].weaponDataLow.GetParameterByIndex(selectedWeaponParameterIndex).min);
				max = Math.Max(max, combatConfiguration.weaponConfigurations[j].weaponDataMedium.GetParameterByIndex(selectedWeaponParameterIndex).min);
				max = Math.Max(max, combatConfiguration.weaponConfigurations[j].weaponDataHigh.GetParameterByIndex(selectedWeaponParameterIndex).min);
				max = Math.Max(max, combatConfiguration.weaponConfigurations[j].weaponDataLow.GetParameterByIndex(selectedWeaponParameterIndex).max);
				max = Math.Max(max, combatConfiguration.weaponConfigurations[j].weaponDataMedium.GetParameterByIndex(selectedWeaponParameterIndex).max);
				max = Math.Max(max, combatConfiguration.weaponConfigurations[j].weaponDataHigh.GetParameterByIndex(selectedWeaponParameterIndex).max);

				min = Math.Min(min, combatConfiguration.weaponConfigurations[j].weaponDataLow.GetParameterByIndex(selectedWeaponParameterIndex).min);
				min = Math.Min(min, combatConfiguration.weaponConfigurations[j].weaponDataMedium.GetParameterByIndex(selectedWeaponParameterIndex).min);
				min = Math.Min(min, combatConfiguration.weaponConfigurations[j].weaponDataHigh.GetParameterByIndex(selectedWeaponParameterIndex).min);
				min = Math.Min(min, combatConfiguration.weaponConfigurations[j].weaponDataLow.GetParameterByIndex(selectedWeaponParameterIndex).max);
				min = Math.Min(min, combatConfiguration.weaponConfigurations[j].weaponDataMedium.GetParameterByIndex(selectedWeaponParameterIndex).max);
				min = Math.Min(min, combatConfiguration.weaponConfigurations[j].weaponDataHigh.GetParameterByIndex(selectedWeaponParameterIndex).max);
			}

			// Rounded outward to integers as in the other chart. For example, values from 0.3 to
			// 2.7 give an axis from 0 to 3.
			max = (float)Math.Ceiling(max);
			min = (float)Math.Floor(min);

			float diff = max - min;

			// Zero range skips the curves to avoid dividing by zero. An empty configuration list
			// leaves max below min, so this branch is skipped as well.
			if (diff > 0)
			{
				int i;

				// Only as many weapons as there are pens are drawn, so at most six curves are
				// drawn even if the configuration has more entries.
				for (i = 0; i < Math.Min(combatConfiguration.weaponConfigurations.Count, HighlightedWeaponPens.Length); i++)
				{
					float y1min = combatConfiguration.weaponConfigurations[i].weaponDataLow.GetParameterByIndex(selectedWeaponParameterIndex).min;
					float y2min = combatConfiguration.weaponConfigurations[i].weaponDataMedium.GetParameterByIndex(selectedWeaponParameterIndex).min;
					float y3min = combatConfiguration.weaponConfigurations[i].weaponDataHigh.GetParameterByIndex(selectedWeaponParameterIndex).min;

					float y4min = combatConfiguration.weaponConfigurations[i].weaponDataLow.GetParameterByIndex(selectedWeaponParameterIndex).max;
					float y5min = combatConfiguration.weaponConfigurations[i].weaponDataMedium.GetParameterByIndex(selectedWeaponParameterIndex).max;
					float y6min = combatConfiguration.weaponConfigurations[i].weaponDataHigh.GetParameterByIndex(selectedWeaponParameterIndex).max;

					e.Graphics.DrawLine(HighlightedWeaponPens[i], x1, y1 - (float)(y1min - min) / diff * yRange, x2, y1 - (float)(y2min - min) / diff * yRange);
					e.Graphics.DrawLine(HighlightedWeaponPens[i], x2, y1 - (float)(y2min - min) / diff * yRange, x3, y1 - (float)(y3min - min) / diff * yRange);

					e.Graphics.DrawLine(LegendWeaponPens[i], x1, y1 - (float)(y4min - min) / diff * yRange, x2, y1 - (float)(y5min - min) / diff * yRange);
					e.Graphics.DrawLine(LegendWeaponPens[i], x2, y1 - (float)(y5min - min) / diff * yRange, x3, y1 - (float)(y6min - min) / diff * yRange);
				}
			}

			Pen axisPen = new Pen(Color.Black, 1.0f);
			Font axisFont = new Font("Verdana", 8.0f);
			Brush axisBrush = new SolidBrush(Color.Black);

			int j1;

			// Legend rows follow weapon order and are labelled with each entry's
			// weaponDataLow.Weapon, 20 px apart, capped at six like the curves.
			for (j1 = 0; j1 < Math.Min(combatConfiguration.weaponConfigurations.Count, LegendWeaponPens.Length); j1++)
			{
				e.Graphics.DrawLine(LegendWeaponPens[j1], x3 + 20, yMax + 20 * j1 + 10, x3 + 35, yMax + 20 * j1 + 10);
				e.Graphics.DrawString(combatConfiguration.weaponConfigurations[j1].weaponDataLow.Weapon, axisFont, axisBrush, x3 + 40, yMax + 20 * j1 + 10 - e.Graphics.MeasureString(combatConfiguration.weaponConfigurations[j1].weaponDataLow.Weapon, axisFont).Height / 2);
			}

			e.Graphics.DrawLine(axisPen, xBorderRight - yMin, ySize, pbWeaponParameters.Size.Width - legendWidth, ySize);
			e.Graphics.DrawLine(axisPen, xBorderRight, ySize + yMin, xBorderRight, yMax);

			e.Graphics.DrawLine(axisPen, xBorderRight + xSize / 2, ySize, xBorderRight + xSize / 2, ySize + yMin);
			e.Graphics.DrawLine(axisPen, xBorderRight + xSize    , ySize, xBorderRight + xSize    , ySize + yMin);

			e.Graphics.DrawString("Low"   , axisFont, axisBrush, xBorderRight - e.Graphics.MeasureString("Low"   , axisFont).Width / 2 , ySize + yMin);
			e.Graphics.DrawString("Medium", axisFont, axisBrush, xBorderRight + xSize / 2 - e.Graphics.MeasureString("Medium", axisFont).Width / 2 , ySize + yMin);
			e.Graphics.DrawString("High"  , axisFont, axisBrush, xBorderRight + xSize - e.Graphics.MeasureString("High"  , axisFont).Width / 2 , ySize + yMin);

			int tickCount = 5;
			for (int tick = 0; tick < tickCount; tick++)
			{
				y1 = ySize - tick * yDiff / (tickCount - 1);

				float value = min + tick * diff / (tickCount - 1);
				value = Math.Min(value, max);

				e.Graphics.DrawLine(axisPen, xBorderRight - yMin, y1, xBorderRight, y1);

				String s = "" + value;
				SizeF size = e.Graphics.MeasureString(s, axisFont);
				e.Graphics.DrawString(s, axisFont, axisBrush, xBorderRight - yMin - size.Width, y1 - size.Height / 2);
			}

			e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
		}

		/// <summary>
		/// Loops until the user cancels or picks a name that passes
		/// ResourceDatabase.IsValidResourceName. A name with no extension gets .aicc appended
		/// before the check. This method returns false on every path, including a successful load.
		/// </summary>
		public bool RequestLoad()
		{
			OpenFileDialog fileDialog = new OpenFileDialog();
			fileDialog.Filter = "Combat Configuration files (*.aicc)|*.aicc";
			fileDialog.RestoreDirectory = true;
			fileDialog.AddExtension = true;

			if (lastFolder != null)
			{
				fileDialog.InitialDirectory = lastFolder;
			}

			while(true)
			{
				if (fileDialog.ShowDialog() != DialogResult.OK)
				{
					return false;
				}

				if (string.IsNullOrEmpty(System.IO.Path.GetExtension(fileDialog.FileName)))
				{
					fileDialog.FileName += ".aicc";
				}

				// Only the base name is validated; the folder part of the path is checked later
				// through the resource ID protocol.
				if (ResourceDatabase.IsValidResourceName(Path.GetFileNameWithoutExtension(fileDialog.FileName)))
				{
					break;
				}
				else
				{
					System.Windows.Forms.MessageBox.Show("Invalid Filename\nOnly English letters, numbers, ' ', '_' are allowed.\nPlease enter a different name", "Invalid Name", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}

			// Files outside the project's assembly folder do not resolve to the "assembly"
			// protocol and are rejected with the expected root path shown.
			ResourceID inResourceID = ResourceDatabase.Instance.ConvertFilePathToResourceID(fileDialog.FileName);
			if (inResourceID.ProtocolName != "assembly")
			{
				string projectRootPath = ResourceDatabase.Instance.ConvertResourceIDToFilePath(new ResourceID("assembly:/"));
				string errorMessage = String.Format("All entity data files must be stored under the current project's assembly folder.\n(Which is '{0}' for the currently selected project)", projectRootPath);
				MessageBox.Show((string) errorMessage, "Unable to open file", MessageBoxButtons.OK, MessageBoxIcon.Error);

				return false;
			}

			// XmlResolver is cleared so the reader does not resolve external resources. The
			// deserialized object replaces combatConfiguration before its entry count is checked.
			using (XmlReader XmlReader = new XmlTextReader(ResourceDatabase.Instance.LoadResource(inResourceID, 100)) { XmlResolver = null })
			{
				XmlDocument doc = new XmlDocument();
				doc.Load(XmlReader);
				combatConfiguration = (CombatConfiguration)G2XmlSerializer.DefaultInstance.DeserializeWithName(typeof(CombatConfiguration), "root", doc);
			}

			// RefreshUI indexes entries 0 to 5, so a file with fewer than six entries is discarded
			// and replaced by a new document. In that case currentFile stays null and the Save
			// button stays disabled.
			if (combatConfiguration.weaponConfigurations.Count < 6)
			{
				MessageBox.Show("File data is corrupt, should contain 6 weapon configurations! Creating new document.", "Failed!", MessageBoxButtons.OK, MessageBoxIcon.Error);
				CreateNew();
			}
			else
			{
				SetCurrentFile(fileDialog.FileName);
			}

			RefreshUI();
			
			return false;
		}

		/// <summary>
		/// Expects currentFile to be a path that already passed the assembly-folder check;
		/// btnToolSave_Click only calls this when a file is set. The check-out result is compared
		/// only with Failed, so any other state lets the write proceed.
		/// </summary>
		public bool RequestSave()
		{
			ResourceID inResourceID = ResourceDatabase.Instance.ConvertFilePathToResourceID(currentFile);

			if (sourceControlService.TryEnsureResourceCheckedOut(inResourceID, "File needs to be checked-out before saving, check-out?", false) == CheckoutState.Failed)
			{
				MessageBox.Show("Check-out aborted, cannot save file!", "Cannot save file!", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
			
			// The document is written as ASCII XML under a "root" element, matching the name
			// RequestLoad deserializes.
			using (XmlWriter XmlWriter = new XmlTextWriter(ResourceDatabase.Instance.CreateResource(inResourceID), Encoding.ASCII))
			{
				G2XmlSerializer.DefaultInstance.SerializeWithName(typeof(CombatConfiguration), combatConfiguration, "root", XmlWriter);
			}
			
			return true;
		}

		/// <summary>
		/// Uses the same name validation and assembly-folder check as RequestLoad. Check-out is
		/// requested before writing, and the file becomes current only after the write completes.
		/// The new file is then offered for source control, and the pending-change-list flag is not
		/// used.
		/// </summary>
		public bool RequestSaveAs()
		{
			SaveFileDialog fileDialog = new SaveFileDialog();
			fileDialog.Filter = "Combat Configuration files (*.aicc)|*.aicc";
			fileDialog.RestoreDirectory = true;
			fileDialog.AddExtension = true;

			if (lastFolder != null)
			{
				fileDialog.InitialDirectory = lastFolder;
			}

			while (true)
			{
				if (fileDialog.ShowDialog() != DialogResult.OK)
				{
					return false;
				}

				if (string.IsNullOrEmpty(System.IO.Path.GetExtension(fileDialog.FileName)))
				{
					fileDialog.FileName += ".aicc";
				}

				if (ResourceDatabase.IsValidResourceName(Path.GetFileNameWithoutExtension(fileDialog.FileName)))
				{
					break;
				}
				else
				{
					MessageBox.Show("Invalid Filename\nOnly English letters, numbers, ' ', '_' are allowed.\nPlease enter a different name", "Invalid Name", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}

			ResourceID inResourceID = ResourceDatabase.Instance.ConvertFilePathToResourceID(fileDialog.FileName);
			if (inResourceID.ProtocolName != "assembly")
			{
				string projectRootPath = ResourceDatabase.Instance.ConvertResourceIDToFilePath(new ResourceID("assembly:/"));
				string errorMessage = String.Format("All entity data files must be stored under the current project's assembly folder.\n(Which is '{0}' for the currently selected project)", projectRootPath);
				MessageBox.Show((string) errorMessage, "Unable to save file", MessageBoxButtons.OK, MessageBoxIcon.Error);

				return false;
			}

			if (sourceControlService.TryEnsureResourceCheckedOut(inResourceID, "File needs to be checked-out before saving, check-out?", false) == CheckoutState.Failed)
			{
				MessageBox.Show("Check-out aborted, cannot save file!", "Cannot save file!", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
			
			using (XmlWriter XmlWriter = new XmlTextWriter(ResourceDatabase.Instance.CreateResource(inResourceID), Encoding.ASCII))
			{
				G2XmlSerializer.DefaultInstance.SerializeWithName(typeof(CombatConfiguration), combatConfiguration, "root", XmlWriter);
			}
			// Setting the file here enables plain Save for later edits to the same path.
			SetCurrentFile(fileDialog.FileName);
			
			bool partOfPendingChangeList = false;
			sourceControlService.TryEnsureResourceUnderSourceControl(inResourceID, "Add file to perforce?", out partOfPendingChangeList);

			return true;
		}

		private void btnToolOpen_Click(object sender, EventArgs e)
		{
			RequestLoad();
		}

		private void btnToolSaveAs_Click(object sender, EventArgs e)
		{
			RequestSaveAs();
		}

		/// <summary>
		/// Asks for confirmation because CreateNew discards the current document.
		/// </summary>
		private void btnToolNew_Click(object sender, EventArgs e)
		{
			if (MessageBox.Show("Create new?", "Confirm creation", MessageBoxButtons.YesNo) == DialogResult.Yes)
			{
				CreateNew();
			}
		}

		private void btnToolSave_Click(object sender, EventArgs e)
		{
			// Both null and empty count as no file; the button is also disabled when
			// SetCurrentFile receives null.
			if (currentFile != null && currentFile != "")
			{
				RequestSave();
			}
		}
	}
}
