/*
 * Runs a modal editor over a working list of the script's actors. Init fills that list by cloning
 * each actor from the ScriptModel. It then loads the character combo box, the unassigned character
 * list and the actor list. Adding, renaming and deleting actors, moving characters between the two
 * character lists and changing voice or speed all change only that working list. OK passes the
 * list to UpdateActors; Cancel drops it. Selecting an actor loads its characters and speech
 * settings, and the button states are recomputed from focus and selection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Speech.Synthesis;
using System.Windows.Forms;
using RENNOTIX.Apps.Sweet.SweetDLL.Core;
using RENNOTIX.Apps.Sweet.SweetDLL.SpeechGeneration;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Apps.Sweet.SweetDLL.ActorDatabase
{
    public class ActorDBWindow : Form
    {
        #region Class Designer

        private IContainer components;
        private Button buttonOK;
        private ListView ActorListView;
        private ListView AssignedCharactersListView;
        private ListView UnassignedCharactersListView;
        private Label labelCharacters;
        private Label labelLinkedCharacers;
        private Button AddCharacterMappingbutton;
        private Button RemoveCharacterMappingButton;
        private Button addButton;
        private Button renameButton;
        private Button deleteButton;
        private Button cancelButton;
        private SpeechParametersControl textToSpeechParametersControl;
        private Label selectByCharacterLabel;
        private ComboBox selectByCharacterComboBox;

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
            this.buttonOK = new System.Windows.Forms.Button();
            this.ActorListView = new System.Windows.Forms.ListView();
            this.AssignedCharactersListView = new System.Windows.Forms.ListView();
            this.UnassignedCharactersListView = new System.Windows.Forms.ListView();
            this.labelCharacters = new System.Windows.Forms.Label();
            this.labelLinkedCharacers = new System.Windows.Forms.Label();
            this.AddCharacterMappingbutton = new System.Windows.Forms.Button();
            this.RemoveCharacterMappingButton = new System.Windows.Forms.Button();
            this.addButton = new System.Windows.Forms.Button();
            this.renameButton = new System.Windows.Forms.Button();
            this.deleteButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.selectByCharacterLabel = new System.Windows.Forms.Label();
            this.selectByCharacterComboBox = new System.Windows.Forms.ComboBox();
            this.textToSpeechParametersControl = new RENNOTIX.Apps.Sweet.SweetDLL.SpeechGeneration.SpeechParametersControl();
            this.SuspendLayout();
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOK.Location = new System.Drawing.Point(648, 566);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 27);
            this.buttonOK.TabIndex = 0;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // ActorListView
            // 
            this.ActorListView.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left))));
            this.ActorListView.GridLines = true;
            this.ActorListView.HideSelection = false;
            this.ActorListView.Location = new System.Drawing.Point(12, 42);
            this.ActorListView.MultiSelect = false;
            this.ActorListView.Name = "ActorListView";
            this.ActorListView.Size = new System.Drawing.Size(198, 505);
            this.ActorListView.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.ActorListView.TabIndex = 2;
            this.ActorListView.UseCompatibleStateImageBehavior = false;
            this.ActorListView.View = System.Windows.Forms.View.List;
            // 
            // AssignedCharactersListView
            // 
            this.AssignedCharactersListView.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left))));
            this.AssignedCharactersListView.GridLines = true;
            this.AssignedCharactersListView.Location = new System.Drawing.Point(230, 117);
            this.AssignedCharactersListView.Name = "AssignedCharactersListView";
            this.AssignedCharactersListView.Size = new System.Drawing.Size(229, 430);
            this.AssignedCharactersListView.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.AssignedCharactersListView.TabIndex = 3;
            this.AssignedCharactersListView.UseCompatibleStateImageBehavior = false;
            this.AssignedCharactersListView.View = System.Windows.Forms.View.List;
            this.AssignedCharactersListView.SelectedIndexChanged += new System.EventHandler(this.AssignedCharactersListView_SelectedIndexChanged);
            // 
            // UnassignedCharactersListView
            // 
            this.UnassignedCharactersListView.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.UnassignedCharactersListView.GridLines = true;
            this.UnassignedCharactersListView.Location = new System.Drawing.Point(499, 117);
            this.UnassignedCharactersListView.Name = "UnassignedCharactersListView";
            this.UnassignedCharactersListView.Size = new System.Drawing.Size(304, 430);
            this.UnassignedCharactersListView.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.UnassignedCharactersListView.TabIndex = 4;
            this.UnassignedCharactersListView.UseCompatibleStateImageBehavior = false;
            this.UnassignedCharactersListView.View = System.Windows.Forms.View.List;
            this.UnassignedCharactersListView.SelectedIndexChanged += new System.EventHandler(this.UnassignedCharactersListView_SelectedIndexChanged);
            // 
            // labelCharacters
            // 
            this.labelCharacters.AutoSize = true;
            this.labelCharacters.Location = new System.Drawing.Point(496, 99);
            this.labelCharacters.Name = "labelCharacters";
            this.labelCharacters.Size = new System.Drawing.Size(160, 15);
            this.labelCharacters.TabIndex = 6;
            this.labelCharacters.Text = "Unassigned characters (global)";
            // 
            // labelLinkedCharacers
            // 
            this.labelLinkedCharacers.AutoSize = true;
            this.labelLinkedCharacers.Location = new System.Drawing.Point(227, 99);
            this.labelLinkedCharacers.Name = "labelLinkedCharacers";
            this.labelLinkedCharacers.Size = new System.Drawing.Size(160, 15);
            this.labelLinkedCharacers.TabIndex = 7;
            this.labelLinkedCharacers.Text = "Characters played by this actor";
            // 
            // AddCharacterMappingbutton
            // 
            this.AddCharacterMappingbutton.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.AddCharacterMappingbutton.Location = new System.Drawing.Point(465, 252);
            this.AddCharacterMappingbutton.Name = "AddCharacterMappingbutton";
            this.AddCharacterMappingbutton.Size = new System.Drawing.Size(29, 27);
            this.AddCharacterMappingbutton.TabIndex = 8;
            this.AddCharacterMappingbutton.Text = "<";
            this.AddCharacterMappingbutton.UseVisualStyleBackColor = true;
            this.AddCharacterMappingbutton.Click += new System.EventHandler(this.AddCharacterMappingbutton_Click);
            // 
            // RemoveCharacterMappingButton
            // 
            this.RemoveCharacterMappingButton.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.RemoveCharacterMappingButton.Location = new System.Drawing.Point(465, 287);
            this.RemoveCharacterMappingButton.Name = "RemoveCharacterMappingButton";
            this.RemoveCharacterMappingButton.Size = new System.Drawing.Size(28, 27);
            this.RemoveCharacterMappingButton.TabIndex = 9;
            this.RemoveCharacterMappingButton.Text = ">";
            this.RemoveCharacterMappingButton.UseVisualStyleBackColor = true;
            this.RemoveCharacterMappingButton.Click += new System.EventHandler(this.RemoveCharacterMappingButton_Click);
            // 
            // addButton
            // 
            this.addButton.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.addButton.Location = new System.Drawing.Point(12, 553);
            this.addButton.Name = "addButton";
            this.addButton.Size = new System.Drawing.Size(67, 27);
            this.addButton.TabIndex = 10;
            this.addButton.Text = "Add";
            this.addButton.UseVisualStyleBackColor = true;
            this.addButton.Click += new System.EventHandler(this.addButton_Click);
            // 
            // renameButton
            // 
            this.renameButton.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.renameButton.Location = new System.Drawing.Point(85, 553);
            this.renameButton.Name = "renameButton";
            this.renameButton.Size = new System.Drawing.Size(67, 27);
            this.renameButton.TabIndex = 11;
            this.renameButton.Text = "Rename";
            this.renameButton.UseVisualStyleBackColor = true;
            this.renameButton.Click += new System.EventHandler(this.renameButton_Click);
            // 
            // deleteButton
            // 
            this.deleteButton.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.deleteButton.Location = new System.Drawing.Point(158, 553);
            this.deleteButton.Name = "deleteButton";
            this.deleteButton.Size = new System.Drawing.Size(72, 27);
            this.deleteButton.TabIndex = 12;
            this.deleteButton.Text = "Delete";
            this.deleteButton.UseVisualStyleBackColor = true;
            this.deleteButton.Click += new System.EventHandler(this.deleteButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cancelButton.Location = new System.Drawing.Point(729, 566);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 27);
            this.cancelButton.TabIndex = 15;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // selectByCharacterLabel
            // 
            this.selectByCharacterLabel.AutoSize = true;
            this.selectByCharacterLabel.Location = new System.Drawing.Point(9, 9);
            this.selectByCharacterLabel.MaximumSize = new System.Drawing.Size(80, 0);
            this.selectByCharacterLabel.Name = "selectByCharacterLabel";
            this.selectByCharacterLabel.Size = new System.Drawing.Size(55, 30);
            this.selectByCharacterLabel.TabIndex = 17;
            this.selectByCharacterLabel.Text = "Select by character";
            // 
            // selectByCharacterComboBox
            // 
            this.selectByCharacterComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.selectByCharacterComboBox.FormattingEnabled = true;
            this.selectByCharacterComboBox.Location = new System.Drawing.Point(70, 12);
            this.selectByCharacterComboBox.Name = "selectByCharacterComboBox";
            this.selectByCharacterComboBox.Size = new System.Drawing.Size(140, 23);
            this.selectByCharacterComboBox.TabIndex = 18;
            this.selectByCharacterComboBox.SelectedIndexChanged += new System.EventHandler(this.selectByCharacterComboBox_SelectedIndexChanged);
            // 
            // textToSpeechParametersControl
            // 
            this.textToSpeechParametersControl.Actor = null;
            this.textToSpeechParametersControl.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.textToSpeechParametersControl.CharacterName = null;
            this.textToSpeechParametersControl.Location = new System.Drawing.Point(230, 12);
            this.textToSpeechParametersControl.Name = "textToSpeechParametersControl";
            this.textToSpeechParametersControl.Size = new System.Drawing.Size(574, 84);
            this.textToSpeechParametersControl.TabIndex = 16;
            // 
            // ActorDBWindow
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(815, 605);
            this.Controls.Add(this.selectByCharacterComboBox);
            this.Controls.Add(this.selectByCharacterLabel);
            this.Controls.Add(this.textToSpeechParametersControl);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.deleteButton);
            this.Controls.Add(this.renameButton);
            this.Controls.Add(this.addButton);
            this.Controls.Add(this.RemoveCharacterMappingButton);
            this.Controls.Add(this.AddCharacterMappingbutton);
            this.Controls.Add(this.labelLinkedCharacers);
            this.Controls.Add(this.labelCharacters);
            this.Controls.Add(this.UnassignedCharactersListView);
            this.Controls.Add(this.AssignedCharactersListView);
            this.Controls.Add(this.ActorListView);
            this.Controls.Add(this.buttonOK);
            this.Font = new System.Drawing.Font("Arial Unicode MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "ActorDBWindow";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Actor Database";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        /// <summary>
        /// Working list edited by the dialog. Init replaces it with clones of the script's actors,
        /// and only buttonOK_Click hands it back to the script.
        /// </summary>
        private List<Actor> actors = new List<Actor>();
        /// <summary>
        /// Set by Init. Every refresh, the speech control setup and the OK handler read it, so Init
        /// must run before the window is shown.
        /// </summary>
        private ScriptModel script;
        /// <summary>
        /// Index that Items.Add returned for the "None" entry. The items are cleared just before,
        /// so this is 0.
        /// </summary>
        private int selectByCharacterComboBoxNoneIndex;

        #region Methods

        public ActorDBWindow()
        {
            InitializeComponent();
            ActorListView.ItemSelectionChanged += ActorListView_ItemSelectionChanged;
            // The buttons follow the focused list. Mono focuses a clicked control only while its
            // window holds the focus, which this window does not get back when a dialog shown over
            // it (actor name, delete question) closes; so a click focuses its list itself.
            foreach (var listView in new[] { ActorListView, AssignedCharactersListView, UnassignedCharactersListView })
            {
                listView.MouseDown += (sender, e) => ((Control)sender).Focus();
            }
            // RefreshTextToSpeechParametersControl detaches this handler while it loads an actor
            // and attaches it again afterwards.
            textToSpeechParametersControl.SpeechParametersChanged += TextToSpeechParamatersControl_TextToSpeechParamatersChanged;
        }

        public void Init(ScriptModel scriptModel)
        {
            script = scriptModel;
            // Clone's result is cast back to Actor. Edits then go to these copies rather than to
            // the actors still held by the script.
            actors = this.script.Actors.Select(actor => actor.Clone()).Cast<Actor>().ToList();
            AssignedCharactersListView.Items.Clear();
            textToSpeechParametersControl.Clear();
            // No actor is selected after RefreshActorList, so the speech control ends up disabled
            // and cleared, and rename, delete and mapping buttons are off.
            RefreshSelectByCharacterComboBox();
            RefreshCharacterList();
            RefreshActorList();
            RefreshTextToSpeechParametersControl();
            UpdateButtonEnabledStates();
        }

        private void RefreshSelectByCharacterComboBox()
        {
            selectByCharacterComboBox.Items.Clear();
            // Stays at index 0 above the sorted character names, so choosing it never matches a
            // character.
            selectByCharacterComboBoxNoneIndex = selectByCharacterComboBox.Items.Add("None");
            foreach (string str in ((object[]) ListUtil.ToArray(ScriptModel.CharacterCollection)).OrderBy(ch => ch))
            {
                selectByCharacterComboBox.Items.Add(str);
            }
            // Raises SelectedIndexChanged, whose handler does nothing for the None index.
            selectByCharacterComboBox.SelectedIndex = selectByCharacterComboBoxNoneIndex;
        }

        private void RefreshCharacterList()
        {
            UnassignedCharactersListView.Items.Clear();

            // Blank names are skipped. Each item uses the character text as both key and label, so
            // RemoveByKey below can find it.
            foreach (string character in ScriptModel.CharacterCollection)
            {
                if (!StringUtil.IsNullOrWhiteSpace(character))
                {
                    UnassignedCharactersListView.Items.Add(character, character, -1);
                }
            }

            // Removes any character that some actor already plays. With characters A, B and C and
            // one actor playing B, the list shows A and C.
            foreach (Actor actor in actors)
            {
                foreach (string character in (actor.Characters))
                {
                    if (UnassignedCharactersListView.Items.ContainsKey(character))
                    {
                        UnassignedCharactersListView.Items.RemoveByKey(character);
                    }
                }
            }

            UpdateButtonEnabledStates();
        }

        private void RefreshActorList()
        {
            // Clear drops all items, so no actor stays selected after a refresh. Callers that want
            // a selection must restore it by name.
            ActorListView.Clear();
            ActorListView.SelectedIndices.Clear();

            foreach (string actor in actors.Select(actor => actor.Name))
            {
                // The name is also the item key, which lets renameButton_Click and the combo
                // handler find an actor's item with Items.Find.
                ActorListView.Items.Add(actor, actor, -1);
            }

            UpdateButtonEnabledStates();
        }

        private void RefreshTextToSpeechParametersControl()
        {
            if (SelectedActor == null)
            {
                textToSpeechParametersControl.Enabled = false;
                textToSpeechParametersControl.Clear();
                return;
            }

            textToSpeechParametersControl.Enabled = true;
            // While SetupForActor loads the actor's values, any SpeechParametersChanged it raises
            // is not handled. Values being loaded are therefore not written back onto the actor.
            textToSpeechParametersControl.SpeechParametersChanged -= TextToSpeechParamatersControl_TextToSpeechParamatersChanged;

            textToSpeechParametersControl.SetupForActor(this.script, SelectedActor);
            textToSpeechParametersControl.SpeechParametersChanged += TextToSpeechParamatersControl_TextToSpeechParamatersChanged;
        }

        /// <summary>
        /// Looks up the actor by the selected item's text on every read. It returns null when no
        /// item is selected and relies on actor names being unique in the working list.
        /// </summary>
        private Actor SelectedActor
        {
            get
            {
                if (ActorListView.SelectedItems.Count == 1)
                {
                    string name = ActorListView.SelectedItems[0].Text;
                    return actors.FirstOrDefault(actor => actor.Name == name);
                }

                return null;
            }
        }

        private void UpdateButtonEnabledStates()
        {
            // Rename and delete need the actor list itself to have focus. Each mapping button
            // needs its source list focused with a selection. Clicking into the unassigned list
            // therefore disables rename and delete even though an actor stays selected.
            bool a = ActorListView.Focused && SelectedActor != null;
            renameButton.Enabled = a;
            deleteButton.Enabled = a;
            AddCharacterMappingbutton.Enabled = SelectedActor != null && UnassignedCharactersListView.Focused && UnassignedCharactersListView.SelectedItems.Count > 0;
            RemoveCharacterMappingButton.Enabled = SelectedActor != null && AssignedCharactersListView.Focused && AssignedCharactersListView.SelectedItems.Count > 0;
        }
        
        private void TextToSpeechParamatersControl_TextToSpeechParamatersChanged(object sender, EventArgs e)
        {
            Actor actor = SelectedActor;

            if (actor == null)
            {
                return;
            }

            // A null voice keeps the actor's current voice name, while the speed is copied on
            // every change.
            if (textToSpeechParametersControl.Voice != null)
            {
                actor.TextToSpeechVoiceName = textToSpeechParametersControl.Voice;
            }

            actor.TextToSpeechVoiceRate = textToSpeechParametersControl.Speed;
        }

        private void ActorListView_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            Actor actor = SelectedActor;

            AssignedCharactersListView.Items.Clear();

            if (actor != null)
            {
                foreach (string character in actor.Characters)
                {
                    AssignedCharactersListView.Items.Add(character, character, -1);
                }
            }

            // Keeps the combo's character only if the newly selected actor plays it. Otherwise the
            // combo falls back to None, so it never names a character the shown actor does not
            // play.
            if (actor == null || !actor.Characters.Contains((string) selectByCharacterComboBox.SelectedItem))
            {
                selectByCharacterComboBox.SelectedIndex = selectByCharacterComboBoxNoneIndex;
            }

            UpdateButtonEnabledStates();
            // Runs after the assigned list is refilled, loading the speech control for the new
            // actor or disabling it when none is selected.
            RefreshTextToSpeechParametersControl();
        }

        private void AssignedCharactersListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateButtonEnabledStates();
        }

        private void UnassignedCharactersListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateButtonEnabledStates();
        }

        private void AddCharacterMappingbutton_Click(object sender, EventArgs e)
        {
            string str;

            if (SelectedActor == null)
            {
                str = "You need to select an actor in the actor list (the left list) before assigning a character to the character list!";
                MessageBox.Show(str, "Information", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, 0);
                return;
            }

            // Names are gathered first and removed after the loop, because removing items from the
            // list while enumerating its SelectedItems would change the collection being iterated.
            List<string> strList = new List<string>();
            foreach (ListViewItem item in UnassignedCharactersListView.SelectedItems)
            {
                strList.Add(item.Text);
                AssignedCharactersListView.Items.Add(item.Text, item.Text, -1);
                // SelectedActor is resolved again on each pass. The actor selection does not
                // change inside the loop, so every character goes to the same actor.
                SelectedActor.Characters.Add(item.Text);
            }

            foreach (string a in strList)
            {
                UnassignedCharactersListView.Items.RemoveByKey(a);
            }
        }

        private void RemoveCharacterMappingButton_Click(object sender, EventArgs e)
        {
            string str;

            if (SelectedActor == null)
            {
                str = "You need to select an actor in the actor list (the left list) before assigning a character to the character list!";
                MessageBox.Show(str, "Information", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, 0);
                return;
            }

            List<string> strList = new List<string>();
            foreach (ListViewItem item in AssignedCharactersListView.SelectedItems)
            {
                strList.Add(item.Text);
                // The unassigned list sorts ascending, so a returned character drops into
                // alphabetical place.
                UnassignedCharactersListView.Items.Add(item.Text, item.Text, -1);
                SelectedActor.Characters.Remove(item.Text);
            }

            foreach (string a in strList)
            {
                AssignedCharactersListView.Items.RemoveByKey(a);
            }
        }

        private void addButton_Click(object sender, EventArgs e)
        {
            // The current names are passed in so that ActorNameWindow refuses a duplicate. Init
            // with an empty string starts with a blank name box.
            ActorNameWindow nameWindow = new ActorNameWindow(actors.Select(actor => actor.Name));
            nameWindow.Init("");
            DialogResult dialogResult = nameWindow.ShowDialog();

            if (dialogResult == DialogResult.OK)
            {
                // The new actor starts with only a name, and after RefreshActorList nothing is
                // selected.
                actors.Add(new Actor {Name = nameWindow.NewName});
                RefreshActorList();
            }
        }

        private void renameButton_Click(object sender, EventArgs e)
        {
            if (SelectedActor != null)
            {
                // The existing names include the selected actor's own name, so pressing OK with
                // the name unchanged shows the duplicate message.
                ActorNameWindow nameWindow = new ActorNameWindow(actors.Select(actor => actor.Name));
                string oldName = ActorListView.SelectedItems[0].Text;
                nameWindow.Init(oldName);
                nameWindow.ShowDialog();

                if (nameWindow.DialogResult == DialogResult.OK)
                {
                    // Read before RefreshActorList, which clears the selection that SelectedActor
                    // depends on.
                    Actor actor = SelectedActor;
                    actor.Name = nameWindow.NewName;

                    RefreshActorList();
                    // Finds the renamed item by its new key and selects it again, which raises
                    // ItemSelectionChanged and reloads the assigned list and the speech control.
                    ActorListView.Items.Find(nameWindow.NewName, false).FirstOrDefault().Selected = true;
                }
            }
        }

        private void deleteButton_Click(object sender, EventArgs e)
        {
            if (SelectedActor != null)
            {
                if (MessageBox.Show("Are you sure that you want to delete this actor?", "Information", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, 0) == DialogResult.Yes)
                {
                    // Once the actor is removed, RefreshCharacterList finds its characters under
                    // no remaining actor and lists them as unassigned again.
                    actors.Remove(SelectedActor);
                    RefreshActorList();
                    RefreshCharacterList();
                }
            }
        }

        private void selectByCharacterComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Choosing None leaves the current actor selection as it is.
            if (selectByCharacterComboBox.SelectedIndex != selectByCharacterComboBoxNoneIndex)
            {
                // Focus comes first because UpdateButtonEnabledStates enables rename and delete
                // only while the actor list is focused.
                ActorListView.Focus();
                ActorListView.SelectedIndices.Clear();

                string selectedCharacter = (string) selectByCharacterComboBox.SelectedItem;
                // The actor is looked up in the working list, then matched to a list item by name.
                Actor actor = actors.FirstOrDefault(a => a.Characters.Contains(selectedCharacter));

                if (actor != null)
                {
                    ListViewItem item = ActorListView.Items.Find(actor.Name, false).FirstOrDefault();
                    if (item != null)
                    {
                        item.Selected = true;
                    }
                }
            }
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            // Only this path hands the working list to the script. Setting DialogResult closes the
            // modal window.
            this.script.UpdateActors(actors);
            DialogResult = DialogResult.OK;
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            // Closes without calling UpdateActors, so the cloned actors and every change made to
            // them are discarded.
            DialogResult = DialogResult.Cancel;
        }

        #endregion Methods
    }
}
