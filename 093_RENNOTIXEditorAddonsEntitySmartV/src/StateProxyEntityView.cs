/*
 * Property panel for a state proxy entity that lets the user pick a state controller and one of
 * its states, storing the choice in the entity's "m_rState" reference. SetupView must run first:
 * it stores the scene and entity, fills the type choices from the entity's template, and forces
 * the first RefreshControls. Committing a new controller or state reads the current target and
 * resolves the new one through StateEntitiesHelper. It then writes the result with SetTargetState
 * and refreshes. RefreshControls rebuilds the controller and state lists from the scene and
 * composes a suggested name, which the Update name button copies onto the entity.
 */
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.EntityModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace RENNOTIX.Editor.Addons.EntitySmartView
{
	public class StateProxyEntityView : System.Windows.Forms.UserControl, ICustomView
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ComboBox brickComboBox;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox controllerComboBox;
        private System.Windows.Forms.ComboBox stateComboBox;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button buttonUpdateName;
        private System.Windows.Forms.Label labelSuggestedName;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox typeComboBox;
        private String generatedName;
        private Scene scene;
        private Entity entity;


        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.brickComboBox = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.controllerComboBox = new System.Windows.Forms.ComboBox();
            this.stateComboBox = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.labelSuggestedName = new System.Windows.Forms.Label();
            this.buttonUpdateName = new System.Windows.Forms.Button();
            this.typeComboBox = new System.Windows.Forms.ComboBox();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // brickComboBox
            // 
            this.brickComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.brickComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.brickComboBox.Enabled = false;
            this.brickComboBox.FormattingEnabled = true;
            this.brickComboBox.Location = new System.Drawing.Point(69, 20);
            this.brickComboBox.Name = "brickComboBox";
            this.brickComboBox.Size = new System.Drawing.Size(157, 21);
            this.brickComboBox.TabIndex = 1;
            this.brickComboBox.SelectionChangeCommitted += new System.EventHandler(this.brickComboBox_SelectedChangedCommitted);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(6, 50);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(51, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Controller";
            // 
            // label3
            // 
            this.label3.Enabled = false;
            this.label3.Location = new System.Drawing.Point(6, 23);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(31, 13);
            this.label3.TabIndex = 3;
            this.label3.Text = "Brick";
            // 
            // controllerComboBox
            // 
            this.controllerComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.controllerComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.controllerComboBox.FormattingEnabled = true;
            this.controllerComboBox.Location = new System.Drawing.Point(69, 47);
            this.controllerComboBox.Name = "controllerComboBox";
            this.controllerComboBox.Size = new System.Drawing.Size(157, 21);
            this.controllerComboBox.TabIndex = 4;
            this.controllerComboBox.SelectionChangeCommitted += new System.EventHandler(this.controllerComboBox_SelectedChangedCommitted);
            // 
            // stateComboBox
            // 
            this.stateComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.stateComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.stateComboBox.FormattingEnabled = true;
            this.stateComboBox.Location = new System.Drawing.Point(69, 74);
            this.stateComboBox.Name = "stateComboBox";
            this.stateComboBox.Size = new System.Drawing.Size(157, 21);
            this.stateComboBox.TabIndex = 5;
            this.stateComboBox.SelectionChangeCommitted += new System.EventHandler(this.stateComboBox_SelectedChangedCommitted);
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(6, 77);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(32, 13);
            this.label4.TabIndex = 6;
            this.label4.Text = "State";
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.groupBox2);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.typeComboBox);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.brickComboBox);
            this.groupBox1.Controls.Add(this.stateComboBox);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.controllerComboBox);
            this.groupBox1.Location = new System.Drawing.Point(3, 3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(232, 206);
            this.groupBox1.TabIndex = 7;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "StateProxy";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(6, 106);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(32, 13);
            this.label1.TabIndex = 11;
            this.label1.Text = "Type";
            // 
            // groupBox2
            // 
            this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox2.Controls.Add(this.labelSuggestedName);
            this.groupBox2.Controls.Add(this.buttonUpdateName);
            this.groupBox2.Location = new System.Drawing.Point(9, 130);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(217, 65);
            this.groupBox2.TabIndex = 9;
            this.groupBox2.TabStop = false;
            // 
            // labelSuggestedName
            // 
            this.labelSuggestedName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labelSuggestedName.Location = new System.Drawing.Point(6, 16);
            this.labelSuggestedName.Name = "labelSuggestedName";
            this.labelSuggestedName.Size = new System.Drawing.Size(205, 17);
            this.labelSuggestedName.TabIndex = 8;
            this.labelSuggestedName.Text = "Suggested name";
            // 
            // buttonUpdateName
            // 
            this.buttonUpdateName.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonUpdateName.Location = new System.Drawing.Point(126, 36);
            this.buttonUpdateName.Name = "buttonUpdateName";
            this.buttonUpdateName.Size = new System.Drawing.Size(85, 23);
            this.buttonUpdateName.TabIndex = 7;
            this.buttonUpdateName.Text = "Update name";
            this.buttonUpdateName.UseVisualStyleBackColor = true;
            this.buttonUpdateName.Click += new System.EventHandler(this.buttonUpdateName_Click);
            // 
            // typeComboBox
            // 
            this.typeComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.typeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.typeComboBox.FormattingEnabled = true;
            this.typeComboBox.Location = new System.Drawing.Point(69, 103);
            this.typeComboBox.Name = "typeComboBox";
            this.typeComboBox.Size = new System.Drawing.Size(157, 21);
            this.typeComboBox.TabIndex = 10;
            this.typeComboBox.SelectionChangeCommitted += new System.EventHandler(this.typeComboBox_SelectionChangeCommitted);
            // 
            // StateProxyEntityView
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.groupBox1);
            this.Name = "StateProxyEntityView";
            this.Size = new System.Drawing.Size(235, 209);
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        public StateProxyEntityView()
        {
            InitializeComponent();

            // Shows "Not available" and disables the button until a refresh finds both a
            // controller and a state.
            SetSuggestedNameEnabled(false);
        }

        #region ICustomView Members

        public System.Windows.Forms.Control Control
        {
            get { return this; }
        }

        public void OnShow()
        {
        }

        public void OnHide()
        {
        }

        public bool SetupView(Scene scene, Entity entity)
        {
            // A refused entity returns false and leaves the stored scene and entity unchanged.
            if (!entity.SupportedTypes.Contains("ZStateProxyEntity"))
                return false;

            this.scene = scene;
            this.entity = entity;

            typeComboBox.Items.Clear();
            switch (entity.EntityType.GetShortDisplayName())
            {
                case "state_get.entitytemplate":
                    typeComboBox.Items.Add("Get");
                    typeComboBox.Items.Add("Get_");
                    break;

                case "state_set.entitytemplate":
                    typeComboBox.Items.Add("Set");
                    typeComboBox.Items.Add("Set_");
                    break;
            }
            // The empty entry is appended last for every template, so unknown templates offer only
            // "". Selecting index 0 guarantees that GenerateName sees a non-null SelectedItem.
            typeComboBox.Items.Add("");
            typeComboBox.SelectedIndex = 0;

            RefreshControls(true);

            return true;
        }

        public void RefreshControls(bool force = false)
        {
            // A hidden panel skips the rebuild unless forced, as SetupView does; the event
            // handlers call without force.
            if (!this.Visible && !force)
                return;

            Entity currentState = GetTargetState(scene, entity);
            var stateControllers = StateEntitiesHelper.FindStateControllersInScene(scene);
            var currentStateController = StateEntitiesHelper.FindStateControllerForState(stateControllers, currentState);
            var controllerOptions = StateEntitiesHelper.GetEntityNames(stateControllers);

            // The placeholder at index 0 shifts every controller name by one. Index 0 is selected
            // when the current state has no controller.
            controllerOptions.Insert(0, "[None]");
            controllerComboBox.DataSource = controllerOptions;
            if (currentStateController != null && controllerOptions.Contains(currentStateController.Name))
            {
                int selIndex = controllerOptions.IndexOf(currentStateController.Name);
                if (selIndex != controllerComboBox.SelectedIndex)
                    controllerComboBox.SelectedIndex = selIndex;
            }
            else
                controllerComboBox.SelectedIndex = 0;

            if (currentStateController != null)
            {
                IEnumerable<Entity> allStates = StateEntitiesHelper.GetStateEntities(scene, currentStateController);
                var stateOptions = StateEntitiesHelper.GetEntityNames(allStates);
                stateComboBox.DataSource = stateOptions;

                // If the current state's name is not listed, the selection is left as the data
                // binding set it.
                if (currentState != null && stateOptions.Contains(currentState.Name))
                {
                    int selIndex = stateOptions.IndexOf(currentState.Name);
                    if (selIndex != stateComboBox.SelectedIndex)
                        stateComboBox.SelectedIndex = selIndex;
                }
            }
            else
            {
                stateComboBox.DataSource = null;
            }

            GenerateName(currentStateController, currentState);
        }

        #endregion

        private void brickComboBox_SelectedChangedCommitted(object sender, EventArgs e)
        {
        }

        private void controllerComboBox_SelectedChangedCommitted(object sender, EventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;
            String selection = (String)comboBox.Items[comboBox.SelectedIndex];
            var stateControllers = StateEntitiesHelper.FindStateControllersInScene(scene);

            Entity currentState = GetTargetState(scene, entity);
            Entity currentStateController = StateEntitiesHelper.FindStateControllerForState(stateControllers, currentState);
            Entity newStateController = StateEntitiesHelper.FindStateController(stateControllers, selection);

            // Selection didn't change, bail
            if (currentStateController == newStateController)
                return;

            // Switching controller retargets the proxy to that controller's first state. Choosing
            // "[None]" finds no controller, so firstState is null and the reference is cleared.
            Entity firstState = (newStateController != null) ? StateEntitiesHelper.GetFirstState(scene, newStateController) : null;

            // If the new controller is the same as the current, don't change state
            if (currentState == firstState && firstState != null)
                return;

            SetTargetState(entity, firstState);

            RefreshControls();
        }

        private void stateComboBox_SelectedChangedCommitted(object sender, EventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;
            String selection = (String)comboBox.Items[comboBox.SelectedIndex];
            var stateControllers = StateEntitiesHelper.FindStateControllersInScene(scene);

            Entity currentState = GetTargetState(scene, entity);
            Entity currentStateController = StateEntitiesHelper.FindStateControllerForState(stateControllers, currentState);
            // The name is searched only among the states listed by the current target's
            // controller. With no current controller, the first scene entity of that name is
            // taken.
            Entity newState = StateEntitiesHelper.FindState(scene, currentStateController, selection);
            
            // Selection didn't change, bail
            if (currentState == newState)
                return;

            SetTargetState(entity, newState);

            RefreshControls();
        }

        private void typeComboBox_SelectionChangeCommitted(object sender, EventArgs e)
        {
            // The type choice only changes the suggested name's prefix, so a refresh is enough.
            RefreshControls();
        }

        public static Entity GetTargetState(Scene scene, Entity stateSetEntity)
        {
            if (stateSetEntity != null)
            {
                // This direct cast throws if "m_rState" holds anything other than an
                // EntityReference; a null value returns null.
                var r = (EntityReference)stateSetEntity.EntityData.GetPropertyValue("m_rState");
                if (r != null)
                    return scene.FindEntity(r.entityID);
            }
            return null;
        }

        public static void SetTargetState(Entity stateSetEntity, Entity entity)
        {
            if (stateSetEntity != null)
            {
                EntityReference r;
                // A null target stores a default EntityReference instead of an ID, which is how
                // choosing "[None]" clears the selection.
                if (entity != null)
                    r = new EntityReference(entity.ID);
                else
                    r = new EntityReference();

                stateSetEntity.SetPropertyValue("m_rState", r);
            }
        }

        private void buttonUpdateName_Click(object sender, EventArgs e)
        {
            if (entity.Name != generatedName)
                entity.Name = generatedName;
        }

        private void GenerateName(Entity currentStateController, Entity currentState)
        {
            if (currentStateController != null && currentState != null)
            {
                // The name is the controller name, an underscore, the type prefix, then the state
                // name. For example, "Door", "Get_" and "Open" give "Door_Get_Open", and the empty
                // type gives "Door_Open".
                this.generatedName = String.Format("{0}_{1}{2}",
                    currentStateController.Name,
                    typeComboBox.SelectedItem.ToString(),
                    currentState.Name);
                // generatedName is assigned before enabling, so the label picks up the new value.
                SetSuggestedNameEnabled(true);
            }
            else
            {
                SetSuggestedNameEnabled(false);
            }
        }

        private void SetSuggestedNameEnabled(bool enabled)
        {
            if (enabled)
                this.labelSuggestedName.Text = this.generatedName;
            else
                this.labelSuggestedName.Text = "Not available";

            this.labelSuggestedName.Enabled = enabled;
            this.buttonUpdateName.Enabled = enabled;
        }
	}
}
