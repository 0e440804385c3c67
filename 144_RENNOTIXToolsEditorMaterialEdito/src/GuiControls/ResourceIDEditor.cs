/*
 * Implements a Windows Forms row for editing one resource identifier of a material attribute: a
 * title on the left, a read-only text box, and Clear, Browse and optional Edit buttons laid out
 * right to left. The value lives in the bound MaterialResourceAttribute after Initialize, or in a
 * local ResourceID before that. Every assignment through Value, Clear, drag-drop or a committed
 * text edit goes through Reset, which checks the extension against the resource type, rewrites the
 * value with ConvertValue, stores it and refreshes the text. NormalizeResourceUri reverses that
 * rewrite wherever the asset browser, the file system, drag-out or the definition default needs
 * the assembly form.
 */
#region Imports
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Forms;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.UserDialog;
using RENNOTIX.Tools.MaterialEditorModel;
using RENNOTIX.ToolsBase.Controls;
using RENNOTIX.ToolsBase.Model.PluginServices;
#endregion

namespace RENNOTIX.Tools.Editor.MaterialEditor.GuiControls
{
    public class ResourceIDEditor : UserControl, IMaterialInstanceElementEditor
    {
        /// <summary>
        /// The painting styles are set before InitializeComponent; assigning the default title then
        /// runs OnTextChanged, which measures the title and lays out the child controls.
        /// </summary>
        public ResourceIDEditor()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            InitializeComponent();
            Text = "Name";
        }
        #region Designer Area
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ResourceIDEditor));
            this.btnBrowse = new System.Windows.Forms.Button();
            this.textBox = new System.Windows.Forms.TextBox();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.cmiClear = new System.Windows.Forms.ToolStripMenuItem();
            this.cmiBrowse = new System.Windows.Forms.ToolStripMenuItem();
            this.cmiEdit = new System.Windows.Forms.ToolStripMenuItem();
            this.cmiSelectInAssetBrowser = new System.Windows.Forms.ToolStripMenuItem();
            this.btnEdit = new System.Windows.Forms.Button();
            this.btnClear = new System.Windows.Forms.Button();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnBrowse
            // 
            this.btnBrowse.Location = new System.Drawing.Point(437, 0);
            this.btnBrowse.Margin = new System.Windows.Forms.Padding(0);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new System.Drawing.Size(20, 20);
            this.btnBrowse.TabIndex = 0;
            this.btnBrowse.Text = "…";
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            // 
            // textBox
            // 
            this.textBox.AllowDrop = true;
            this.textBox.BackColor = System.Drawing.SystemColors.Window;
            this.textBox.ContextMenuStrip = this.contextMenuStrip1;
            this.textBox.Location = new System.Drawing.Point(92, 1);
            this.textBox.Margin = new System.Windows.Forms.Padding(0);
            this.textBox.Name = "textBox";
            this.textBox.ReadOnly = true;
            this.textBox.Size = new System.Drawing.Size(298, 20);
            this.textBox.TabIndex = 2;
            this.textBox.TextChanged += new System.EventHandler(this.textBox_TextChanged);
            this.textBox.SizeChanged += new System.EventHandler(this.textBox_SizeChanged);
            this.textBox.DragDrop += new System.Windows.Forms.DragEventHandler(this.textBox_DragDrop);
            this.textBox.MouseMove += new System.Windows.Forms.MouseEventHandler(this.textBox_MouseMove);
            this.textBox.Leave += new System.EventHandler(this.textBox_Leave);
            this.textBox.DragEnter += new System.Windows.Forms.DragEventHandler(this.textBox_DragEnter);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cmiClear,
            this.cmiBrowse,
            this.cmiEdit,
            this.cmiSelectInAssetBrowser});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(204, 92);
            // 
            // cmiClear
            // 
            this.cmiClear.Name = "cmiClear";
            this.cmiClear.Size = new System.Drawing.Size(203, 22);
            this.cmiClear.Text = "Clear";
            this.cmiClear.Click += new System.EventHandler(this.cmiClear_Click);
            // 
            // cmiBrowse
            // 
            this.cmiBrowse.Name = "cmiBrowse";
            this.cmiBrowse.Size = new System.Drawing.Size(203, 22);
            this.cmiBrowse.Text = "Browse...";
            this.cmiBrowse.Click += new System.EventHandler(this.cmiBrowse_Click);
            // 
            // cmiEdit
            // 
            this.cmiEdit.Name = "cmiEdit";
            this.cmiEdit.Size = new System.Drawing.Size(203, 22);
            this.cmiEdit.Text = "Open in Associated Tool";
            this.cmiEdit.Click += new System.EventHandler(this.cmiEdit_Click);
            // 
            // cmiSelectInAssetBrowser
            // 
            this.cmiSelectInAssetBrowser.Name = "cmiSelectInAssetBrowser";
            this.cmiSelectInAssetBrowser.Size = new System.Drawing.Size(203, 22);
            this.cmiSelectInAssetBrowser.Text = "Select in Asset Browser";
            this.cmiSelectInAssetBrowser.Click += new System.EventHandler(this.cmiSelectInAssetBrowser_Click);
            // 
            // btnEdit
            // 
            this.btnEdit.Image = ((System.Drawing.Image)(resources.GetObject("btnEdit.Image")));
            this.btnEdit.Location = new System.Drawing.Point(457, 0);
            this.btnEdit.Margin = new System.Windows.Forms.Padding(0);
            this.btnEdit.Name = "btnEdit";
            this.btnEdit.Size = new System.Drawing.Size(20, 20);
            this.btnEdit.TabIndex = 3;
            this.btnEdit.UseVisualStyleBackColor = true;
            this.btnEdit.Visible = false;
            this.btnEdit.Click += new System.EventHandler(this.btnEdit_Click);
            // 
            // btnClear
            // 
            this.btnClear.Image = ((System.Drawing.Image)(resources.GetObject("btnClear.Image")));
            this.btnClear.Location = new System.Drawing.Point(390, 0);
            this.btnClear.Margin = new System.Windows.Forms.Padding(0);
            this.btnClear.Name = "btnClear";
            this.btnClear.Size = new System.Drawing.Size(20, 20);
            this.btnClear.TabIndex = 4;
            this.btnClear.Tag = "";
            this.btnClear.UseVisualStyleBackColor = true;
            this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
            // 
            // ResourceIDEditor
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ContextMenuStrip = this.contextMenuStrip1;
            this.Controls.Add(this.btnClear);
            this.Controls.Add(this.btnEdit);
            this.Controls.Add(this.textBox);
            this.Controls.Add(this.btnBrowse);
            this.Name = "ResourceIDEditor";
            this.Size = new System.Drawing.Size(477, 20);
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button btnBrowse;
        private System.Windows.Forms.TextBox textBox;
        private System.Windows.Forms.Button btnEdit;
        private System.Windows.Forms.Button btnClear;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem cmiClear;
        private System.Windows.Forms.ToolStripMenuItem cmiBrowse;
        private System.Windows.Forms.ToolStripMenuItem cmiEdit;
        private System.Windows.Forms.ToolStripMenuItem cmiSelectInAssetBrowser;

        #endregion
        #region Variables and constants
        /// <summary>
        /// Lower bound on the text box width, used by both layout and the minimum size; the setter
        /// never stores less than 20.
        /// </summary>
        int minimumTextBoxWidth = 50;
        /// <summary>
        /// Computed by CalculateMinSize and returned by MinimumSize; its height also pins
        /// MaximumSize.
        /// </summary>
        Size minSize;

        /// <summary>
        /// element, attributeDefinition and resAttribute stay null until Initialize runs; while
        /// resAttribute is null, the value is kept in resId instead.
        /// </summary>
        MaterialSimpleGuiElement element;
        MaterialCommonDefinitions.AttributeDefinition attributeDefinition;
        MaterialResourceAttribute resAttribute;
        ResourceID resId = ResourceID.Empty;
        /// <summary>
        /// Measured title width plus 5 pixels, used as the text box's left edge. CalculateMinSize
        /// leaves it unchanged when Text is empty.
        /// </summary>
        int titleWidth;

        /// <summary>
        /// Selects how values are validated, converted, displayed and browsed; Initialize replaces
        /// it with the attribute's own type.
        /// </summary>
        string resourceType = "tex";
        bool editButtonEnabled;
        bool clearButtonEnabled = true;
        /// <summary>
        /// Set when the text box text changes outside UpdateText, and cleared by UpdateText; it
        /// decides whether Return, Escape or leaving the box does anything.
        /// </summary>
        private bool dirty;
        /// <summary>
        /// UpdateText holds this flag for the duration of its using block, so textBox_TextChanged
        /// ignores programmatic text updates.
        /// </summary>
        readonly ScopeFlag updating = new ScopeFlag();

        #endregion
        #region Properties and events

        [Browsable(false)]
        public MaterialGuiElement GuiElement
        {
            get
            {
                return element;
            }
        }

        [Browsable(false)]
        public MaterialAttribute Attribute
        {
            get
            {
                return resAttribute;
            }
        }

        /// <summary>
        /// Raised only by the Value setter, and only when Reset accepts the value, even if the
        /// accepted value equals the old one; calling Reset directly raises nothing.
        /// </summary>
        public event MaterialInstanceElementEditorChangedHandler ValueChanged;

        [Browsable(true)]
        public override string Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                base.Text = value;
            }
        }

        public int MinimumTextBoxWidth
        {
            get { return minimumTextBoxWidth; }
            set
            {
                // For example, assigning 10 stores 20; the minimum size is then recomputed and the
                // control is clamped to it.
                minimumTextBoxWidth = Math.Max(20, value);

                CalculateMinSize();
                ControlUtil.UpdateSizeToMinMax(this);
            }
        }

        public bool EditButtonEnabled
        {
            get { return editButtonEnabled; }
            set
            {
                if (editButtonEnabled != value)
                {
                    // The chained assignment keeps the menu item, the button and the flag in step;
                    // OnSizeChanged is then called so the buttons are repositioned.
                    cmiEdit.Visible = btnEdit.Visible = editButtonEnabled = value;
                    CalculateMinSize();
                    OnSizeChanged(EventArgs.Empty);
                }
            }
        }

        public bool ClearButtonEnabled
        {
            get { return clearButtonEnabled; }
            set
            {
                if (clearButtonEnabled != value)
                {
                    cmiClear.Visible = btnClear.Visible = clearButtonEnabled = value;
                    CalculateMinSize();
                    OnSizeChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// The setter only stores the type; it neither revalidates nor redisplays the current
        /// value.
        /// </summary>
        [DefaultValue("tex")]
        public string ResourceType
        {
            get
            {
                return resourceType;
            }
            set
            {
                resourceType = value;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ResourceID Value
        {
            get
            {
                if (resAttribute == null)
                    return resId;
                return resAttribute.Value;
            }
            set
            {
                // Reset returns false when CheckValue rejects the value, in which case no event is
                // raised.
                if (Reset(value) && (ValueChanged != null))
                    ValueChanged(this);
            }
        }

        /// <summary>
        /// A rejected value leaves the stored value untouched but disables the select and edit menu
        /// items. An accepted value is converted, stored and displayed; with type "tex",
        /// "assembly:/a/b.texture" is stored as "tex:a/b".
        /// </summary>
        public bool Reset(ResourceID value)
        {
            if (!CheckValue(value))
            {
                cmiSelectInAssetBrowser.Enabled = false;
                cmiEdit.Enabled = false;
                return false;
            }

            value = ConvertValue(value);

            if (resAttribute != null)
            {
                resAttribute.Value = value;
            }
            else
            {
                resId = value;
            }

            UpdateText();
            return true;
        }

        /// <summary>
        /// The resource type is read from the attribute before UpdateText so the display uses the
        /// right prefix handling. Setting Text triggers a title re-measure, and the edit button is
        /// shown only for "tex".
        /// </summary>
        public void Initialize(MaterialSimpleGuiElement element, MaterialAttribute attribute, MaterialCommonDefinitions.AttributeDefinition definition)
        {
            G2Debug.Assert(element != null && element.GuiElementClass == "ZMaterialGuiResourceIdentifierEditGroup");
            G2Debug.Assert(attribute != null && attribute is MaterialResourceAttribute);
            G2Debug.Assert(definition != null);

            this.element = element;
            this.resAttribute = (MaterialResourceAttribute)attribute;
            this.resourceType = this.resAttribute.ResourceType;
            this.attributeDefinition = definition;
            this.Text = element.Title;
            UpdateText();
            EditButtonEnabled = this.resourceType == "tex";
            CalculateMinSize();
            OnSizeChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Always reports the computed minSize; assignments are dropped so outside layout code
        /// cannot override it.
        /// </summary>
        public override Size MinimumSize
        {
            get
            {
                return minSize;
            }
            set
            {
                //forcing
            }
        }

        /// <summary>
        /// The width may grow up to 4000 while the height is pinned to the minimum, so the control
        /// only stretches horizontally.
        /// </summary>
        public override Size MaximumSize
        {
            get
            {
                return new Size(4000, minSize.Height);
            }
            set
            {
                //forcing
            }
        }

        #endregion
        #region Methods

        /// <summary>
        /// The title is drawn in whatever width remains after the text box, browse and, if shown,
        /// edit widths. For example, 477 − 298 − 20 = 159 pixels, never less than 4. It is
        /// left-aligned, vertically centred and trimmed with an ellipsis.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (!string.IsNullOrEmpty(Text))
            {
                using (var brush = new SolidBrush(ForeColor))
                {
                    using (var format = new StringFormat(StringFormatFlags.NoWrap))
                    {
                        format.Alignment = StringAlignment.Near;
                        format.LineAlignment = StringAlignment.Center;
                        format.Trimming = StringTrimming.EllipsisCharacter;
                        var rect = ClientRectangle;
                        rect.Width = Math.Max(4, rect.Width - textBox.Width - btnBrowse.Width);

                        if (editButtonEnabled)
                            rect.Width = Math.Max(4, rect.Width - btnEdit.Width);

                        e.Graphics.DrawString(Text, Font, brush, rect, format);
                    }
                }
            }
        }

        /// <summary>
        /// The title's measured width depends on the font, so the minimum size must be recomputed
        /// and applied.
        /// </summary>
        protected override void OnFontChanged(EventArgs e)
        {
            CalculateMinSize();
            ControlUtil.UpdateSizeToMinMax(this);

            base.OnFontChanged(e);
        }

        /// <summary>
        /// A new title changes titleWidth, so the size is recomputed and OnSizeChanged moves the
        /// text box's left edge.
        /// </summary>
        protected override void OnTextChanged(EventArgs e)
        {
            CalculateMinSize();
            OnSizeChanged(EventArgs.Empty);

            base.OnTextChanged(e);
        }

        /// <summary>
        /// The buttons are placed from the right edge leftwards. With Right 477 and all buttons
        /// shown: Edit at 457, then a 6-pixel gap, Browse at 431, Clear at 411. The text box runs
        /// from titleWidth to 411, e.g. 92 to width 319, but is never narrower than
        /// minimumTextBoxWidth.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            // The size is clamped first so ClientSize already reflects the min and max bounds
            // before the buttons are positioned.
            ControlUtil.UpdateSizeToMinMax(this);

            btnEdit.Height = btnBrowse.Height = btnClear.Height = ClientSize.Height;
            int currentLeft = ClientRectangle.Right;

            if (editButtonEnabled)
            {
                btnEdit.Left = currentLeft - btnEdit.Width;
                currentLeft -= btnEdit.Width + 6;
            }
            btnBrowse.Left = currentLeft - btnBrowse.Width;
            currentLeft -= btnBrowse.Width;

            if (clearButtonEnabled)
            {
                btnClear.Left = currentLeft - btnClear.Width;
                currentLeft -= btnClear.Width;
            }
            textBox.Left = titleWidth;
            textBox.Width = Math.Max(minimumTextBoxWidth, currentLeft - titleWidth);

            base.OnSizeChanged(e);
        }

        /// <summary>
        /// Return and Escape are declared input keys so they reach ProcessDialogKey handling in
        /// this control.
        /// </summary>
        protected override bool IsInputKey(Keys keyData)
        {
            return base.IsInputKey(keyData) || keyData == Keys.Return || keyData == Keys.Escape;
        }

        /// <summary>
        /// Both keys are consumed by returning true, so they are not passed on to the parent.
        /// Return commits a pending edit; Escape reverts the text only when it has been changed.
        /// </summary>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            if (keyData == Keys.Return)
            {
                EnterText();
                return true;
            }
            else if (keyData == Keys.Escape)
            {
                if (dirty)
                    UpdateText();
                return true;
            }
            else
            {
                return base.ProcessDialogKey(keyData);
            }
        }

        /// <summary>
        /// Width = minimum text box + Browse + (Edit + 6 gap if shown) + Clear if shown + title
        /// width. For example, 50 + 20 + 26 + 20 + 92 = 208. Height follows the text box.
        /// </summary>
        private void CalculateMinSize()
        {
            minSize.Height = textBox.Height;
            minSize.Width = minimumTextBoxWidth + btnBrowse.Width;

            if (editButtonEnabled)
                minSize.Width += btnEdit.Width + 6;

            if (clearButtonEnabled)
                minSize.Width += btnClear.Width;

            // With no title there is nothing to measure, so no title width is added.
            if (string.IsNullOrEmpty(Text))
                return;

            // A Graphics object is needed to measure the title in the current font.
            using (var graphics = CreateGraphics())
            {
                titleWidth = (int)(graphics.MeasureString(Text, Font).Width) + 5;
                minSize.Width += titleWidth;
            }
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            Browse();
        }

        /// <summary>
        /// For "materialclass" a picker dialog is shown, and the result is assigned through Value
        /// so it is validated and announced. For other types a start resource is chosen and shown
        /// in the asset browser: the current texture normalized back to assembly form, or a fixed
        /// root for "matdesc", "scene" and "wl2".
        /// </summary>
        private void Browse()
        {
            if (resourceType == "materialclass")
            {
                ResourceID materialID = Value;
                if (MaterialUtils.BrowseForMaterialclass(this, ref materialID))
                {
                    Value = materialID;
                }
            }
            else
            {
                ResourceID resID = new ResourceID();
                if (resourceType == "tex")
                {
                    resID = NormalizeResourceId(Value, resourceType);
                }
                else if (resourceType == "matdesc")
                {
                    resID = new ResourceID("assembly:/_PRO/Effects/Templates/MaterialDescriptors");
                }
                else if (resourceType == "scene")
                {
                    resID = new ResourceID("assembly:/");
                }
                else if (resourceType == "wl2")
                {
                    resID = new ResourceID("assembly:/");
                }
                SelectInAssetBrowser(resID);
            }
        }

        /// <summary>
        /// Empty identifiers are ignored. The action is looked up by name, and SelectedResources is
        /// set before Click so the action operates on this identifier; if the action is absent,
        /// only a debug line is written.
        /// </summary>
        private void SelectInAssetBrowser(ResourceID resourceID)
        {
            if (resourceID.IsEmpty)
                return;

            var servicesSrv = ServiceManager.Instance.GetServiceInstance<IResourceActionsService>();
            var browseAction = servicesSrv.NavigationResourceActions.FindAction("AssetView.TreeContextMenuGroup.SelectInAssetBrowser");
            if (browseAction != null)
            {
                servicesSrv.SelectedResources = new ResourceID[] { resourceID };
                browseAction.Click();
            }
            else
            {
                G2Debug.WriteLine("Could not find Action {0}. It has possibly been renamed or removed.", "AssetView.TreeContextMenuGroup.SelectInAssetBrowser");
            }
        }

        /// <summary>
        /// Material classes open in the material editor service; other types go to EditExternally.
        /// The context menu's Edit item calls EditExternally directly for every type.
        /// </summary>
        private void btnEdit_Click(object sender, EventArgs e)
        {
            if (resourceType == "materialclass")
            {
                var materialEditorSrv = ServiceManager.Instance.GetServiceInstance<IMaterialEditorService>();
                materialEditorSrv.EditMaterialClass(Value);
            }
            else
            {
                EditExternally();
            }
        }

        private void EditExternally()
        {
            if (EnumerableUtil.IsEmpty(Value.ToString()))
                return;

            // Only "tex" produces a file name; for any other type fileName stays null and nothing
            // is opened.
            string fileName = null;
            if (resourceType == "tex")
            {
                ResourceID resId = NormalizeResourceId(Value, resourceType);
                // The path is lowercased so the following case-sensitive replacements match. Every
                // "assembly" becomes "construction" and ".texture" becomes ".psd", so
                // ".../assembly/x/y.texture" turns into ".../construction/x/y.psd".
                fileName = Singleton<ResourceDatabase>.Instance.ConvertResourceIDToFilePath(resId).ToLowerInvariant();
                if (!string.IsNullOrEmpty(fileName))
                {
                    fileName = fileName.Replace("assembly", "construction").Replace(".texture", ".psd");
                }
            }


            if (!string.IsNullOrEmpty(fileName))
            {
                if (!File.Exists(fileName))
                {
                    Dialog.ShowError("File " + fileName + " could not be found!");
                    return;
                }

                // UseShellExecute opens the file with the application associated to its extension.
                // A Win32Exception, for example when no association exists, is shown as an error
                // instead of being thrown.
                using (Process proc = new Process())
                {
                    proc.EnableRaisingEvents = false;
                    proc.StartInfo.FileName = fileName;
                    proc.StartInfo.UseShellExecute = true;

                    try
                    {
                        proc.Start();
                    }
                    catch (Win32Exception exception)
                    {
                        Dialog.ShowError(string.Format("Unable to open file {0}: {1}", fileName, exception.Message));
                    }
                }
            }
        }

        /// <summary>
        /// Restores the definition's default, first normalized to assembly form and then converted
        /// back by Reset. For example, "tex:a/b" goes to "assembly:/a/b.texture" and back to
        /// "tex:a/b". With no definition the result is Empty, which CheckValue always accepts.
        /// </summary>
        private void Clear()
        {
            Value = NormalizeResourceUri(attributeDefinition != null ? attributeDefinition.Value : null, resourceType);
        }

        private void btnClear_Click(object sender, EventArgs e)
        {
            Clear();
        }

        /// <summary>
        /// Displays the stored value without its type prefix. "tex:a/b#c" shows "a/b#c",
        /// "matdesc:x/#y.template" shows "x/#y.template", and "assembly:/m/n.materialclass" shows
        /// "m/n" (prefix and suffix removed case-insensitively).
        /// </summary>
        private void UpdateText()
        {
            dirty = false;

            using (updating.Set())
            {
                if (resourceType == "tex")
                {
                    textBox.Text = Value.ToString().Replace("tex:", string.Empty);
                }
                else if (resourceType == "matdesc")
                {
                    textBox.Text = Value.ToString().Replace("matdesc:", string.Empty).Replace("//", "/");
                }
                else if (resourceType == "scene")
                {
                    textBox.Text = Value.ToString().Replace("assembly:", string.Empty);
                }
                else if (resourceType == "wl2")
                {
                    textBox.Text = Value.ToString();
                }
                else if (resourceType == "materialclass")
                {
                    const string prefix = "assembly:/";
                    string text = Value.ToString();
                    if (text.StartsWith(prefix, StringComparison.InvariantCultureIgnoreCase))
                        text = text.Remove(0, prefix.Length);
                    const string suffix = ".materialclass";
                    if (text.EndsWith(suffix, StringComparison.InvariantCultureIgnoreCase))
                        text = text.Remove(text.Length - suffix.Length);
                    textBox.Text = text;
                }
                else
                {
                    G2Debug.Fail("Invalid resource type found in MaterialInstance editor/ResourceID editor");
                }
            }
            // The text turns grey when the stored value equals the definition default, compared
            // case-insensitively as strings.
            bool isDefaultValue = attributeDefinition != null && String.Compare(Value.ToString(), attributeDefinition.Value, true, CultureInfo.InvariantCulture) == 0;
            textBox.ForeColor = isDefaultValue ? Color.DarkGray : SystemColors.WindowText;
            // Selecting and editing are offered only for a non-empty value.
            cmiSelectInAssetBrowser.Enabled = !Value.IsEmpty;
            cmiEdit.Enabled = !Value.IsEmpty;
        }

        /// <summary>
        /// Candidates are checked in order: a list with exactly one identifier, a single
        /// ResourceID, or text that parses as an identifier. Effect is set to Copy only when the
        /// candidate also passes CheckValue; otherwise Effect is not assigned.
        /// </summary>
        private void textBox_DragEnter(object sender, DragEventArgs e)
        {

            ResourceID draggedResourceId = ResourceID.Empty;
            bool foundOne = false;
            if (e.Data.GetDataPresent(typeof(List<ResourceID>)))
            {
                List<ResourceID> droppedResIds;
                e.Data.GetData(out droppedResIds);
                if (droppedResIds.Count == 1)
                {
                    draggedResourceId = droppedResIds[0];
                    foundOne = true;
                }
            }
            else if (e.Data.GetDataPresent(typeof(ResourceID)))
            {
                e.Data.GetData(out draggedResourceId);
                foundOne = true;
            }
            else if (e.Data.GetDataPresent(DataFormats.Text))
            {
                string resIdStr;
                e.Data.GetData(out resIdStr);

                if (ResourceID.IsValidResourceID(resIdStr))
                {
                    draggedResourceId = new ResourceID(resIdStr);
                    foundOne = true;
                }
            }
            if (!foundOne)
                return;
            if (CheckValue(draggedResourceId))
                e.Effect = DragDropEffects.Copy;
        }

        /// <summary>
        /// A list drop uses its first element. Every branch assigns through Value, so Reset
        /// validates the dropped identifier again.
        /// </summary>
        private void textBox_DragDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(List<ResourceID>)))
            {
                Value = e.Data.GetData<List<ResourceID>>()[0];
            }
            else if (e.Data.GetDataPresent(typeof(ResourceID)))
            {
                Value = e.Data.GetData<ResourceID>();
            }
            else
            {
                Value = new ResourceID(e.Data.GetData<string>());
            }
        }

        /// <summary>
        /// Leaving the box commits any pending edit, then puts the caret at the end of the text.
        /// </summary>
        private void textBox_Leave(object sender, EventArgs e)
        {
            EnterText();
            MoveToEnd();
        }

        /// <summary>
        /// When the box is resized while not focused, the caret is put back at the end of the text.
        /// </summary>
        private void textBox_SizeChanged(object sender, EventArgs e)
        {
            if (!textBox.Focused)
                MoveToEnd();
        }

        /// <summary>
        /// Nothing happens unless the text changed. Valid text becomes the new value; invalid text
        /// is discarded by UpdateText, which restores the stored value.
        /// </summary>
        private void EnterText()
        {
            if (!dirty) 
                return;

            if (ValidateText())
            {
                Value = new ResourceID(textBox.Text);
                cmiSelectInAssetBrowser.Enabled = !Value.IsEmpty;
                cmiEdit.Enabled = !Value.IsEmpty;
            }
            else
            {
                UpdateText();
            }
        }

        /// <summary>
        /// The selection is cleared and the caret first moved to 0, then to the end, so the caret
        /// ends up after the last character.
        /// </summary>
        private void MoveToEnd()
        {
            textBox.SelectionLength = 0;
            textBox.SelectionStart = 0;
            textBox.SelectionStart = textBox.Text.Length;
        }

        /// <summary>
        /// Rewrites assembly URIs into the stored form. For "tex", "assembly:/a/b.texture?/c.tex"
        /// becomes "tex:a/b?/c.tex", then "tex:a/b?/c", then "tex:a/b#c". For "matdesc",
        /// "assembly:/x/y.template" becomes "matdesc:x/#y.template" with '#' inserted after the
        /// last slash. Other types pass through unchanged.
        /// </summary>
        private ResourceID ConvertValue(ResourceID resID)
        {
            if (resourceType == "tex")
            {
                string str = resID.ToString().ToLowerInvariant().Replace("assembly:/", "tex:");
                str = str.Replace(".texture", "");
                str = str.Replace(".tex", "");
                str = str.Replace("?/", "#");
                return new ResourceID(str);
            }
            else if (resourceType == "matdesc")
            {
                string str = resID.ToString().ToLowerInvariant().Replace("assembly:/", "matdesc:");
                int lastSlash = str.LastIndexOf('/');
                if (lastSlash > 0)
                    str = str.Insert(lastSlash + 1, "#");
                return new ResourceID(str);
            }
            else
            {
                return resID;
            }
        }

        /// <summary>
        /// Empty is always accepted so a value can be cleared. "scene" requires extension "entity"
        /// and "matdesc" requires "template", both compared in lower case. Any other type must
        /// equal its extension exactly, with case significant.
        /// </summary>
        private bool CheckValue(ResourceID value)
        {
            if (value.IsEmpty)
                return true;

            if (resourceType == "scene")
            {
                return value.PlatformNeutralExtension.ToLowerInvariant() == "entity";
            }
            else if (resourceType == "matdesc")
            {
                return value.PlatformNeutralExtension.ToLowerInvariant() == "template";
            }
            else
            {
                return value.PlatformNeutralExtension == resourceType;
            }
        }

        /// <summary>
        /// Unchanged text counts as valid; changed text must both parse as an identifier and pass
        /// CheckValue.
        /// </summary>
        private bool ValidateText()
        {
            return !dirty || (ResourceID.IsValidResourceID(textBox.Text) && CheckValue(new ResourceID(textBox.Text)));
        }

        /// <summary>
        /// Programmatic updates are ignored while updating is held. Otherwise the edit is marked
        /// pending and the text is coloured red while invalid.
        /// </summary>
        private void textBox_TextChanged(object sender, EventArgs e)
        {
            if (updating)
                return;

            dirty = true;
            textBox.ForeColor = ValidateText() ? SystemColors.WindowText : Color.Red;
        }

        /// <summary>
        /// A drag starts only once the pointer, in parent coordinates, is outside this control's
        /// bounds with the left button held. The payload carries the normalized identifier as a
        /// one-item list plus a string made of "EditorDropData: " and the list serialized to XML.
        /// </summary>
        private void textBox_MouseMove(object sender, MouseEventArgs e)
        {
            // is the mouse within the control bounds?
            Point mousePos = Control.MousePosition;
            if (Bounds.Contains(Parent.PointToClient(mousePos)))
                return;

            // is the left mouse button pressed?
            if (e.Button != MouseButtons.Left)
                return;

            ResourceID resourceId = NormalizeResourceId(Value, resourceType);

            // initiate the drag operation
            List<ResourceID> draggedResIds = new List<ResourceID>{resourceId};
            DataObject dataObj = new DataObject();
            dataObj.SetData(draggedResIds);
            string droppedString = "EditorDropData" + ": " + G2XmlSerializer.DefaultInstance.SerializeToString<object>(draggedResIds);
            dataObj.SetData(droppedString);
            DoDragDrop(dataObj, DragDropEffects.Copy);
        }

        private void cmiClear_Click(object sender, EventArgs e)
        {
            Clear();
        }

        private void cmiBrowse_Click(object sender, EventArgs e)
        {
            Browse();
        }

        private void cmiEdit_Click(object sender, EventArgs e)
        {
            EditExternally();
        }

        private void cmiSelectInAssetBrowser_Click(object sender, EventArgs e)
        {
            // The stored form is converted back to assembly form before being handed to the asset
            // browser.
            ResourceID resourceId = NormalizeResourceId(Value, resourceType);
            SelectInAssetBrowser(resourceId);
        }

        /// <summary>
        /// Reverses ConvertValue. "tex:a/b#c" becomes "assembly:/a/b.texture?/c.tex" and "tex:a/b"
        /// becomes "assembly:/a/b.texture"; a '#' at index 0 does not count.
        /// "matdesc:x/#y.template" becomes "assembly:/x/y.template". A null or empty input gives
        /// Empty, and other types are wrapped unchanged.
        /// </summary>
        private static ResourceID NormalizeResourceUri(string resourceUri, string resourceType)
        {
            if (string.IsNullOrEmpty(resourceUri))
                return ResourceID.Empty;

            string normalizedUri = string.Empty;
            if (resourceType == "tex")
            {
                normalizedUri = resourceUri.Replace("tex:", "assembly:/");
                if (normalizedUri.IndexOf('#') > 0)
                {
                    normalizedUri = normalizedUri.Replace("#", ".texture?/");
                    normalizedUri = normalizedUri + ".tex";
                }
                else
                {
                    normalizedUri = normalizedUri + ".texture";
                }
            }
            else if (resourceType == "matdesc")
            {
                normalizedUri = resourceUri.Replace("matdesc:", "assembly:/");
                normalizedUri = normalizedUri.Replace("#", "");
            }
            else
            {
                return new ResourceID(resourceUri);
            }

            return new ResourceID(normalizedUri);

        }

        /// <summary>
        /// Works on the identifier's string form, so the same rules as NormalizeResourceUri apply.
        /// </summary>
        private static ResourceID NormalizeResourceId(ResourceID resourceId, string resourceType)
        {
            return NormalizeResourceUri(resourceId.ToString(), resourceType);
        }
        #endregion
    }

}
