/*
 * Lets the user pick or type a name for a new version that isn't already a node key in a given
 * TreeView. The constructor fills the combo box with eight preset names and every top-level node's
 * version name. Each one is first passed through MakeUnique so it is free in the tree. The OK
 * handler checks the final text against the tree once more, then stores it, or closes with Abort
 * when it is taken.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;

namespace TextureMonger
{
    /// <summary>
    /// This is used to specify a name for a new version.
    /// </summary>
    public class AddVersionDialog : Form
    {
        /// <summary>
        /// Stays empty unless the OK handler accepted a name, so VersionName is meaningful only
        /// after a DialogResult of OK.
        /// </summary>
        private string versionName = "";

        private System.ComponentModel.IContainer components;
        private ComboBox comboBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button button1;
        private TreeView versionTree;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // comboBox1
            // 
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Location = new System.Drawing.Point(89, 12);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new System.Drawing.Size(148, 21);
            this.comboBox1.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(71, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Version name";
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(246, 10);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(71, 23);
            this.button1.TabIndex = 2;
            this.button1.Text = "OK";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // AddVersionDialog
            // 
            this.AcceptButton = this.button1;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(329, 47);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.comboBox1);
            this.Name = "AddVersionDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Select a version name...";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Returns the version name that the user selected.
        /// </summary>
        public string VersionName
        {
            get { return versionName; }
        }

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="versionTree">The version tree to draw version names from.</param>
        public AddVersionDialog(TreeView versionTree)
        {
            InitializeComponent();

            List<string> vNames = new List<string>();
            this.versionTree = versionTree;

            foreach (string name in new string[8] { 
				MakeUnique("Diffuse_a", versionTree),
				MakeUnique("Specular_a", versionTree),
				MakeUnique("Normal_a", versionTree),
				MakeUnique("Height_a", versionTree),
				MakeUnique("Emissive_a", versionTree),
				MakeUnique("Detail_a", versionTree),
				MakeUnique("Mask_a", versionTree),
				MakeUnique("Cube_a", versionTree) })
            {
                // Two sources can resolve to the same free name, so each suggestion is kept once,
                // in first-seen order.
                if (!vNames.Contains(name))
                    vNames.Add(name);
            }
            foreach (VersionTreeNode node in versionTree.Nodes)
            {
                string name = MakeUnique(node.Version.Name, versionTree);
                if (!vNames.Contains(name))
                    vNames.Add(name);
            }
            foreach (string name in vNames)
                comboBox1.Items.Add(name);

            // Selects the free form of Diffuse_a; the list is never empty because the eight
            // presets are always added.
            comboBox1.SelectedIndex = 0;
        }

        /// <summary>
        /// Gives name a suffix of a to z letters after its last underscore, then bumps its last
        /// letter until no node in the tree has it as key: with Diffuse_a and Diffuse_b taken,
        /// Diffuse_a yields Diffuse_c. A name with no underscore, or with other characters after
        /// its last one, first gets _a appended, so Normal_2 becomes Normal_2_a.
        /// </summary>
        private string MakeUnique(string name, TreeView versionTree)
        {
            string letterList = "abcdefghijklmnopqrstuvwxyz";
            string appendix = "";
            int appendixIndex = name.LastIndexOf('_');
            bool isValid = false;
            if (appendixIndex != -1)
            {
                isValid = true;
                appendix = name.Substring(appendixIndex + 1);
                foreach (char c in appendix.ToCharArray())
                {
                    if (letterList.IndexOf(c) == -1)
                    {
                        isValid = false;
                        break;
                    }
                }
            }

            if (!isValid)
            {
                name += "_" + letterList[0];
                appendixIndex = name.LastIndexOf('_');
                appendix = letterList[0].ToString();
            }

            char letter;
            int letterIndex;
            while (versionTree.Nodes.ContainsKey(name))
            {
                letter = name.ToLower()[name.Length - 1];
                letterIndex = letterList.IndexOf(letter);
                // A last character outside a to z, or a z, gets an a appended instead of being
                // replaced, so a taken Mask_z is tried next as Mask_za.
                if (letterIndex == -1)
                {
                    name += letterList[0];
                }
                else
                {
                    // Next version name...
                    if (letterIndex + 1 == letterList.Length)
                        name += letterList[0];
                    else
                        name = name.Substring(0, name.Length - 1) + letterList[letterIndex + 1];
                }
            }
            return name;
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // Setting DialogResult closes the modal form; a name already in the tree closes it
            // with Abort and leaves VersionName empty.
            if (versionTree.Nodes.ContainsKey(comboBox1.Text))
            {
                this.DialogResult = DialogResult.Abort;
                return;
            }

            this.DialogResult = DialogResult.OK;
            this.versionName = comboBox1.Text;
        }
    }
}
