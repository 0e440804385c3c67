/*
 * A modal dialog that lets the user choose one replace target from the EntityReplacer singleton,
 * fill in that target's parameters and run a replace over the given entity list items. Picking a
 * target clears the collected values, rebuilds one edit control per parameter in paramsPanel and
 * validates. Every later edit revalidates, and Start is enabled only when all checks pass. Start
 * gathers main and referenced document IDs, may ask for confirmation, checks out saved referenced
 * documents, then runs the replace under a progress window and closes with OK.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using RENNOTIX.Base.Model.Progress;
using RENNOTIX.Editor.EntityListModel;
using RENNOTIX.Editor.EntityReplaceEngine;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Services;
using RENNOTIX.Tools.UserDialog;
using RENNOTIX.ToolsBase.Model.PluginServices;

namespace RENNOTIX.Editor.EntityListWindows
{
	public sealed class EntityReplaceWindow : Form
	{
		private IContainer components;
		private Panel headerPanel;
		private Label label1;
		private Panel footerPanel;
		private ComboBox replaceComboBox;
		private Button startButton;
		private Panel paramsPanel;
		private Button cancelButton;
		private ToolTip errorTooltip;

		/// <summary>
		/// Set by Replace before the dialog is shown and passed unchanged to the operation.
		/// </summary>
		private IEnumerable< EntityListItem > items;
		/// <summary>
		/// Null until the user picks a target; GenerateGUI and ValidateParams read it, so they run
		/// only after a selection.
		/// </summary>
		private IEntityReplaceTarget selectedTarget;

		protected override void Dispose( bool disposing )
		{
			if ( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			components = new Container();
			headerPanel = new Panel();
			replaceComboBox = new ComboBox();
			label1 = new Label();
			footerPanel = new Panel();
			cancelButton = new Button();
			startButton = new Button();
			paramsPanel = new Panel();
			errorTooltip = new ToolTip( components );
			headerPanel.SuspendLayout();
			footerPanel.SuspendLayout();
			SuspendLayout();
			// 
			// headerPanel
			// 
			headerPanel.Controls.Add( replaceComboBox );
			headerPanel.Controls.Add( label1 );
			headerPanel.Dock = DockStyle.Top;
			headerPanel.Location = new Point( 0, 0 );
			headerPanel.Name = "headerPanel";
			headerPanel.Padding = new Padding( 4, 0, 8, 0 );
			headerPanel.Size = new Size( 429, 39 );
			headerPanel.TabIndex = 0;
			// 
			// replaceComboBox
			// 
			replaceComboBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			replaceComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			replaceComboBox.FormattingEnabled = true;
			replaceComboBox.Location = new Point( 86, 8 );
			replaceComboBox.Margin = new Padding( 3, 3, 0, 3 );
			replaceComboBox.Name = "replaceComboBox";
			replaceComboBox.Size = new Size( 334, 21 );
			replaceComboBox.TabIndex = 1;
			replaceComboBox.SelectedIndexChanged += replaceComboBox_SelectedIndexChanged;
			// 
			// label1
			// 
			label1.AutoSize = true;
			label1.Location = new Point( 4, 11 );
			label1.Name = "label1";
			label1.Size = new Size( 73, 13 );
			label1.TabIndex = 0;
			label1.Text = "Replace type:";
			// 
			// footerPanel
			// 
			footerPanel.Controls.Add( cancelButton );
			footerPanel.Controls.Add( startButton );
			footerPanel.Dock = DockStyle.Bottom;
			footerPanel.Location = new Point( 0, 224 );
			footerPanel.Name = "footerPanel";
			footerPanel.Size = new Size( 429, 39 );
			footerPanel.TabIndex = 1;
			// 
			// cancelButton
			// 
			cancelButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			cancelButton.DialogResult = DialogResult.Cancel;
			cancelButton.Location = new Point( 334, 6 );
			cancelButton.Name = "cancelButton";
			cancelButton.Size = new Size( 86, 23 );
			cancelButton.TabIndex = 1;
			cancelButton.Text = "Cancel";
			cancelButton.TextImageRelation = TextImageRelation.ImageBeforeText;
			cancelButton.UseVisualStyleBackColor = true;
			// 
			// startButton
			// 
			startButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			startButton.Enabled = false;
			startButton.Image = Properties.Resources.GearPencil;
			startButton.Location = new Point( 242, 6 );
			startButton.Name = "startButton";
			startButton.Size = new Size( 86, 23 );
			startButton.TabIndex = 0;
			startButton.Text = "Start";
			startButton.TextImageRelation = TextImageRelation.ImageBeforeText;
			startButton.UseVisualStyleBackColor = true;
			startButton.Click += startButton_Click;
			// 
			// paramsPanel
			// 
			paramsPanel.AutoScroll = true;
			paramsPanel.Dock = DockStyle.Fill;
			paramsPanel.Location = new Point( 0, 39 );
			paramsPanel.Name = "paramsPanel";
			paramsPanel.Size = new Size( 429, 185 );
			paramsPanel.TabIndex = 2;
			// 
			// errorTooltip
			// 
			errorTooltip.BackColor = Color.LightGray;
			errorTooltip.ForeColor = Color.Red;
			errorTooltip.ToolTipIcon = ToolTipIcon.Error;
			errorTooltip.ToolTipTitle = "Invalid parameter";
			// 
			// EntityReplaceWindow
			// 
			AutoScaleDimensions = new SizeF( 6F, 13F );
			AutoScaleMode = AutoScaleMode.Font;
			CancelButton = cancelButton;
			ClientSize = new Size( 429, 263 );
			ControlBox = false;
			Controls.Add( paramsPanel );
			Controls.Add( footerPanel );
			Controls.Add( headerPanel );
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "EntityReplaceWindow";
			Text = "Replace Entity Features";
			headerPanel.ResumeLayout( false );
			headerPanel.PerformLayout();
			footerPanel.ResumeLayout( false );
			ResumeLayout( false );
		}

		/// <summary>
		/// Returns true only when startButton_Click has run the replace and set DialogResult to OK;
		/// Cancel gives false. The using disposes the form afterwards.
		/// </summary>
		public static bool Replace( IWin32Window owner, IEnumerable< EntityListItem > items )
		{
			using ( EntityReplaceWindow dlg = new EntityReplaceWindow() )
			{
				dlg.items = items;
				return dlg.ShowDialog( owner ) == DialogResult.OK;
			}
		}

		/// <summary>
		/// Maps parameter DisplayName to its current text; ValidateParams fills it and the same
		/// instance is handed to the operation, so it holds the last validated values.
		/// </summary>
		private readonly Dictionary< string, string > paramValues = new Dictionary< string, string >();
		/// <summary>
		/// Maps DisplayName to its edit control; Add throws if a target has two parameters with the
		/// same DisplayName.
		/// </summary>
		private readonly Dictionary< string, Control > editControls = new Dictionary< string, Control >();


		private EntityReplaceWindow()
		{
			InitializeComponent();

			// The combo starts with no selection and Start is disabled, so nothing runs until a
			// target is chosen.
			foreach ( var target in Singleton< EntityReplacer >.Instance.Targets )
			{
				replaceComboBox.Items.Add( new TargetWrapper( target ) );
			}
		}

		private void replaceComboBox_SelectedIndexChanged( object sender, EventArgs e )
		{
			selectedTarget = ( ( TargetWrapper )replaceComboBox.SelectedItem ).Target;
			// Drops values keyed by the previous target's parameter names before the new ones are
			// collected.
			paramValues.Clear();
			GenerateGUI();
			ValidateParams();
		}

		private void GenerateGUI()
		{
			paramsPanel.SuspendLayout();

			// Copied into a list first, since disposing a child control removes it from
			// paramsPanel.Controls and would change the collection while it is enumerated.
			List< Control > disposeList = new List< Control >( paramsPanel.Controls.Cast< Control >() );
			foreach ( var control in disposeList )
			{
				control.AllowDrop = false;
				control.Dispose();
			}
			editControls.Clear();

			int maximumParamsPanelWidth = 0;
			int maximumLabelWidth = 0;
			int y = 4;

			foreach ( var parameter in selectedTarget.Parameters )
			{
				Control editControl;
				// Parameters with a fixed value list get a drop-down; the rest get a text box that
				// accepts drops.
				if ( parameter.PossibleValues != null )
				{
					ComboBox comboBox = new ComboBox() { Tag = parameter, DropDownStyle = ComboBoxStyle.DropDownList };
					comboBox.Items.AddRange( parameter.PossibleValues.ToArray() );
					if ( !string.IsNullOrEmpty( parameter.DefaultValue ) )
					{
						comboBox.SelectedItem = parameter.DefaultValue;
					}
					// The handler is attached after the default is set, so the default alone does
					// not run validation; validation runs once the whole GUI has been generated.
					comboBox.SelectedIndexChanged += combo_SelectedIndexChanged;

					editControl = comboBox;
				}
				else
				{
					TextBox textBox = new TextBox() { Tag = parameter, AllowDrop = true, BorderStyle = BorderStyle.Fixed3D };
					if ( !string.IsNullOrEmpty( parameter.DefaultValue ) )
					{
						textBox.Text = parameter.DefaultValue;
					}
					// The default text is set before this handler is attached, so it does not
					// trigger validation by itself.
					textBox.TextChanged += textBox_TextChanged;
					textBox.DragEnter += textBox_DragEnter;
					textBox.DragDrop += textBox_DragDrop;

					editControl = textBox;
				}

				editControls.Add( parameter.DisplayName, editControl );
				paramsPanel.Controls.Add( editControl );

				Label paramLabel = new Label() { Text = parameter.DisplayName, AutoSize = true };
				paramsPanel.Controls.Add( paramLabel );

				maximumLabelWidth = Math.Max( maximumLabelWidth, paramLabel.Width );

				editControl.Top = y;
				// Centres the label on its edit control: with an edit height of 20 and a label
				// height of 13, the label top is y + 3 after integer division.
				paramLabel.Location = new Point( 8, y + ( editControl.Height - paramLabel.Height ) / 2 );

				// Label margin, label, gap and a 150 pixel minimum edit width; a 73 pixel label
				// needs 16 + 73 + 8 + 150 = 247.
				int requiredParamsPanelWidth = 16 + paramLabel.Width + 8 + 150;
				maximumParamsPanelWidth = Math.Max( maximumParamsPanelWidth, requiredParamsPanelWidth );

				y += editControl.Height + 4;
			}

			// Check if the form should be extended so all parameters can be shown

			if ( paramsPanel.Height < y )
			{
				// Grows the form by the shortfall so all rows fit; the form only grows and is
				// never shrunk for a smaller target. DoEvents lets the docked paramsPanel take its
				// new size before its width is read below.
				Height += ( y - paramsPanel.Height );
				Application.DoEvents();
			}
			if ( paramsPanel.Width < maximumParamsPanelWidth )
			{
				Width += ( maximumParamsPanelWidth - paramsPanel.Width );
				Application.DoEvents();
			}

			// Place edit controls at the right location

			int editControlLeft = maximumLabelWidth + 12;
			// Labels start at 8, so edit controls begin 4 pixels after the widest label: widest 73
			// in a 429 wide panel gives left 85 and width 429 - 8 - 85 = 336.
			int editControlWidth = paramsPanel.Width - 8 - editControlLeft;
			foreach ( var editControl in editControls.Values )
			{
				editControl.Left = editControlLeft;
				editControl.Width = editControlWidth;
				// The anchor is set after sizing so later resizes of the form stretch the edit
				// controls.
				editControl.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			}

			paramsPanel.ResumeLayout();
		}

		private void combo_SelectedIndexChanged( object sender, EventArgs e )
		{
			ValidateParams();
		}


		private void textBox_DragEnter( object sender, DragEventArgs e )
		{
			// Tag holds the parameter assigned in GenerateGUI.
			var parameter = ( EntityReplaceParameter )( ( Control )sender ).Tag;
			string dummy;
			if ( selectedTarget.CanDragDataToParameter( parameter, e.Data, out dummy ) )
			{
				// Copy is preferred over Link when the source allows both.
				if ( ( e.AllowedEffect & DragDropEffects.Copy ) != 0 )
				{
					e.Effect = DragDropEffects.Copy;
				}
				else if ( ( e.AllowedEffect & DragDropEffects.Link ) != 0 )
				{
					e.Effect = DragDropEffects.Link;
				}
			}
		}

		private void textBox_DragDrop( object sender, DragEventArgs e )
		{
			var parameter = ( EntityReplaceParameter )( ( Control )sender ).Tag;
			string draggedParam;
			// Repeats the check to obtain the text for the parameter; assigning Text raises
			// TextChanged, which revalidates.
			bool success = selectedTarget.CanDragDataToParameter( parameter, e.Data, out draggedParam );
			G2Debug.Assert( success );
			( ( Control )sender ).Text = draggedParam;
		}

		private void textBox_TextChanged( object sender, EventArgs e )
		{
			ValidateParams();
		}

		private void ValidateParams()
		{
			bool allValid = true;

			foreach ( var parameter in selectedTarget.Parameters )
			{
				Control editControl = editControls[ parameter.DisplayName ];
				if ( editControl is ComboBox )
				{
					var comboBox = ( ComboBox )editControl;
					// No selection counts as invalid, and an empty string is stored so the key
					// still reaches ValidateParameters.
					if ( comboBox.SelectedIndex == -1 )
					{
						allValid = false;
						paramValues[ parameter.DisplayName ] = "";
					}
					else
					{
						editControl.ResetForeColor();
						paramValues[ parameter.DisplayName ] = comboBox.SelectedItem.ToString();
					}
				}
				else
				{
					string value = editControl.Text;
					paramValues[ parameter.DisplayName ] = value;

					string errorText;
					// A parameter without a validator accepts any text at this stage.
					if ( parameter.Validator != null && !parameter.Validator( value, out errorText ) )
					{
						allValid = false;
						errorTooltip.SetToolTip( editControl, errorText );
						editControl.ForeColor = Color.Red;
					}
					else
					{
						errorTooltip.SetToolTip( editControl, "" );
						editControl.ResetForeColor();
					}
				}
			}

			IDictionary< string, string > invalidParams;
			// The target then checks the values together; each key it reports must be a
			// DisplayName in editControls, and its message replaces that control's tooltip.
			if ( !selectedTarget.ValidateParameters( paramValues, out invalidParams ) )
			{
				allValid = false;
				foreach ( var paramPair in invalidParams )
				{
					Control editControl = editControls[ paramPair.Key ];
					editControl.ForeColor = Color.Red;
					errorTooltip.SetToolTip( editControl, paramPair.Value );
				}
			}

			startButton.Enabled = allValid;
		}

		private List< ResourceID > RemoveUnsavedDocuments( List< ResourceID > docIDs )
		{
			// Empty IDs are dropped: [A, Empty, B] becomes [A, B].
			return docIDs.Where( docID => !docID.IsEmpty ).ToList();
		}


		private void startButton_Click( object sender, EventArgs e )
		{
			var operation = new EntityReplaceOperation() { Items = items, ParameterValues = paramValues, ReplaceTarget = selectedTarget };

			var docIDs = new List< ResourceID >( EntityListUtil.GetMainDocumentResourceIDsFromItems( operation.Items ) );
			var refDocIDs = new List< ResourceID >( EntityListUtil.GetReferencedDocumentResourceIDsFromItems( operation.Items ) );

			// Filter unsaved documents (those with a ResourceID.Empty) out of refDocIDs,
			// as they will automatically be corrected when they are saved.
			refDocIDs = RemoveUnsavedDocuments( refDocIDs );

			IDOMService domService = ServiceManager.Instance.GetServiceInstance< IDOMService >();

			// With no open document mainResource is Empty, so the comparison below differs and
			// confirmation is asked.
			var mainResource = domService.CurrentDocument != null ? domService.CurrentDocument.MainResource : ResourceID.Empty;

			// Confirmation is asked when there are two or more main documents, or the single one
			// is not the current document's main resource.
			if ( docIDs.Count >= 2 || ( docIDs[ 0 ] != mainResource ) )
			{
				DialogQuestion question = new DialogQuestion( "Confirm replace",
					"The selected items refer to external documents as well.\r\n" +
					"Undoing is not possible for changes made in external documents!\r\n" +
					"Do you proceed with the replace anyway?",
					DialogQuestion.YesNo, DialogQuestion.Yes );
				// Dialog.Ask gives an index into question.Buttons; any answer other than Yes
				// returns and leaves the dialog open.
				if ( question.Buttons[ Dialog.Ask( question ) ] != DialogQuestion.Yes )
				{
					return;
				}
			}

			// A failed checkout returns and leaves the dialog open for another try.
			if ( !CheckOutDocuments( refDocIDs ) )
			{
				return;
			}

			using ( ProgressLogWindow.ShowIfHidden( this ) )
			{
				using ( Progress.Start( "Replacing entities", 0, 1 ) )
				{
					Singleton< EntityReplacer >.Instance.Replace( operation );

					// The dialog still closes with OK when errorCount is nonzero.
					int errorCount = operation.Items.Count( item => item.HasErrors );
					Dialog.ShowInformation( this, string.Format( "Replace operation finished with {0} errors.", errorCount ) );

					// Setting DialogResult closes the modal form, so Replace returns true.
					DialogResult = DialogResult.OK;
				}
			}
		}

		private static bool CheckOutDocuments( IEnumerable< ResourceID > docIDs )
		{
			var perforceService = ServiceManager.Instance.GetServiceInstance< ISourceControlService >();

			// Try to check out all documents at once
			var result = perforceService.TryEnsureEntityFilesCheckedOut( docIDs, "The following documents need to be checked out before replacing." );
			// Only a full CheckedOut result allows the replace; any other state aborts it.
			return result == CheckoutState.CheckedOut;
		}

		/// <summary>
		/// The combo box shows each item's ToString, so this wrapper displays the target's
		/// DisplayName while keeping the target itself reachable through Target.
		/// </summary>
		private sealed class TargetWrapper
		{
			public IEntityReplaceTarget Target { get; private set; }

			public TargetWrapper( IEntityReplaceTarget target )
			{
				Target = target;
			}

			public override string ToString()
			{
				return Target.DisplayName;
			}
		}
	}
}
