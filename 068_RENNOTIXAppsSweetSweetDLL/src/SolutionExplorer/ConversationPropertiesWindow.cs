/*
 * Edits a conversation's Ralbetro settings (container object type and play event), shows how its
 * sound definitions resolve, and, for templates under the template root, which character classes
 * it is valid for. The constructor wires owner drawing for the type combo box, then
 * InitControlStates copies model values into the controls. Change handlers keep the play-event
 * checkbox and the sound-definitions label consistent with the chosen type. OK writes the controls
 * back to the model and, for templates, propagates to targets through the solution explorer, while
 * a statistics update for the active language starts when the dialog opens.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Text;
using System.Windows.Forms;

using RENNOTIX.Apps.Sweet.SweetDLL.Core;
using RENNOTIX.Apps.Sweet.SweetDLL.SoundDefinitions;
using RENNOTIX.Apps.Sweet.SweetDLL.Ralbetro;

using System.Threading.Tasks;

namespace RENNOTIX.Apps.Sweet.SweetDLL.SolutionExplorer
{
    public partial class ConversationPropertiesWindow : Form
    {
        /// <summary>
        /// Needed only when OK is pressed on a template, to push the template's settings out to its
        /// targets.
        /// </summary>
        readonly SolutionExplorer solutionExplorer;
        ConversationModel conversation;
        ScriptModel script;
        ComboBoxCustomDraw comboBoxCustomDraw;
        /// <summary>
        /// Holds the statistics update started at the end of InitControlStates; the dialog does not
        /// wait for it.
        /// </summary>
        Task updateStatisticsTask;
        
        public ConversationPropertiesWindow(SolutionExplorer solutionExplorer, ConversationModel conversation, ScriptModel script)
        {
            this.solutionExplorer = solutionExplorer;

            InitializeComponent();
            // The drawer receives the prohibition check so it can consult, item by item, whether a
            // container type is allowed under the conversation's parent folder.
            comboBoxCustomDraw = new ComboBoxCustomDraw(IsComboBoxItemSelectionProhibited);
            ralbetroObjectTypeComboBox.DrawItem += comboBoxCustomDraw.DrawItem;
                        
            this.script = script;
            this.conversation = conversation;
            Text = "Conversation Properties [" + conversation.Name + "]";

            // Must run after script and conversation are assigned, because setting the combo box
            // selection inside it raises SelectedIndexChanged, which reads both.
            InitControlStates();
        }

        void InitControlStates()
        {
            nameTextBox.Text = script.GetLogicalPath(conversation);

            // Init Ralbetro group box
            if (conversation.ConversationType == ConversationModel.ConversationTypeEnum.Conversation)
            {
                // Locked conversations and template targets show the group but cannot change it.
                ralbetroGroupBox.Enabled = isEditable && !(conversation is TemplateTargetConversationModel);

                playEventCheckBox.Checked = conversation.RalbetroPlayEvent.ShouldExist;

                // Add all available conversation types to type combo box
                foreach (ContainerType type in ConversationModel.ConversationObjectTypes)
                {
                    ralbetroObjectTypeComboBox.Items.Add(type.ToString());
                }                
                // Items hold enum names as strings, so the stored type is matched by its ToString
                // form; this assignment also runs the selection handler once.
                ralbetroObjectTypeComboBox.SelectedItem = conversation.RalbetroActorMixerContainerType.ToString();
            }
            else
            {
                ralbetroGroupBox.Enabled = false;
            }

            // Init tabs
            if (conversation is TemplateConversationModel && script.GetParentFolder(conversation) is TemplateRootFolder)
            {
                TemplateConversationModel template = conversation as TemplateConversationModel;
                Template templateElement = script.GetTemplate(template);

                characterClassesSelectionControl.Setup(templateElement.CharacterClasses, template.ValidCharacterClasses);
            }
            else
            {
                tabControl.Controls.Remove(characterClassesTabPage);
            }

            if (conversation is TemplateConversationModel)
            {
                // For templates, OK also propagates the template to its targets (see
                // ApplyProperties).
                OKButton.Text = "Propagate";
            }

            UpdateSoundDefinitionsUI();

            statisticsControl.TitleLabel.Text = string.Format("{0}:", script.SupportedLanguages[Settings.ActiveLanguageCode]);
            // Passed as a one-element array; the active and default language codes let the control
            // compare translations.
            updateStatisticsTask = statisticsControl.UpdateStatisticsAsync(new ConversationModel[]{ conversation}, Settings.ActiveLanguageCode, Settings.ActiveLanguageName, script.DefaultLanguageCode);
        }

        #region UI event handling
        void OKButton_Click(object sender, EventArgs e)
        {
            // Properties are applied before DialogResult is set, since setting it closes the modal
            // dialog.
            ApplyProperties();

            this.DialogResult = DialogResult.OK;
        }

        ContainerType GetSelectedContainerType()
        {
            // Throws if nothing is selected, so callers must check SelectedItem first.
            ContainerType type = (ContainerType)Enum.Parse(typeof(ContainerType), ralbetroObjectTypeComboBox.SelectedItem as String);
            return type;
        }

        void ApplyProperties()
        {
            // No selection exists when the combo box was never filled (non-Conversation types),
            // and the stored type is then left unchanged.
            if (ralbetroObjectTypeComboBox.SelectedItem != null)
            {
                conversation.RalbetroActorMixerContainerType = GetSelectedContainerType();
            }
            conversation.RalbetroPlayEvent.ShouldExist = playEventCheckBox.Checked;

            if (conversation is TemplateConversationModel)
            {
                TemplateConversationModel template = conversation as TemplateConversationModel;
                // Written before syncing so the propagation sees the new class selection.
                template.ValidCharacterClasses = characterClassesSelectionControl.SelectedClasses;

                ConversationCreateDeleteJournal changes = new ConversationCreateDeleteJournal();
                ErrorList errors = new ErrorList();
                // Sync collects problems and created or deleted conversations; each list is shown
                // afterwards only if it has entries.
                solutionExplorer.SyncTemplateToTargets(template, errors, changes);

                errors.ShowIfNonEmpty("The following issues were found while propagating to targets:", "Issues found");
                changes.ShowIfNonEmpty();
            }            
        }

        void cancelButton_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }
        #endregion

        #region UI controls state management
        void ralbetroObjectTypeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            ContainerType type = GetComboBoxSelectedContainerType();

            // A type not permitted under the parent's container type is rejected: the selection
            // snaps back to the model's stored type, which raises this handler again with that
            // type.
            if(IsComboBoxItemSelectionProhibited(type))
            {
                ralbetroObjectTypeComboBox.SelectedItem = conversation.RalbetroActorMixerContainerType.ToString();
                type = conversation.RalbetroActorMixerContainerType;
            }

            // The checkbox changes only on transitions: re-enabling restores the model's saved
            // value, and disabling clears it so ApplyProperties saves false.
            if(CanAttachEventToObjectType(type))
            {
                if(!playEventCheckBox.Enabled)
                {
                    // A locked conversation keeps the checkbox disabled even for a type that
                    // allows events.
                    playEventCheckBox.Enabled = isEditable;
                    playEventCheckBox.Checked = conversation.RalbetroPlayEvent.ShouldExist;
                }
            }
            else if(playEventCheckBox.Enabled)
            {
                playEventCheckBox.Enabled = false;
                playEventCheckBox.Checked = false;
            }

            UpdateSoundDefinitionsUI();
        }

        void UpdateSoundDefinitionsUI()
        {
            // Checks run in order: no sound-definition root, then no event, then fallback lookup;
            // the first that applies sets the label.
            if (SoundDefinitionOperations.FindSoundDefinitionRootFolder(script, conversation) == null)
            {
                soundDefinitionsGroupBox.Enabled = false;
                soundDefinitionOverrideStateLabel.Text = "No sound definitions.";
                return;
            }

            if (!playEventCheckBox.Checked)
            {
                soundDefinitionsGroupBox.Enabled = false;
                soundDefinitionOverrideStateLabel.Text = "No event.";
                return;
            }

            Folder fallback = SoundDefinitionOperations.FindFallback(script, conversation);
            if (fallback != null)
            {
                // Whether the conversation falls back or overrides is decided by the model, not by
                // this dialog.
                if (conversation.GetSoundDefinitionsShouldFallback(script))
                {
                    soundDefinitionOverrideStateLabel.Text = string.Format("Falls back to {0}.", fallback.Name);
                }
                else
                {
                    soundDefinitionOverrideStateLabel.Text = string.Format("Overrides {0}.", fallback.Name);
                }
                return;
            }
            else
            {
                soundDefinitionOverrideStateLabel.Text = "No fallback found.";
            }
        }

        /// <summary>
        /// Also fires for the checkbox changes made by the type handler, so the label follows those
        /// too.
        /// </summary>
        void playEventCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            UpdateSoundDefinitionsUI();
        }

        bool CanAttachEventToObjectType(ContainerType type)
        {
            // VirtualFolder is the only container type that cannot carry a play event.
            return !(type == ContainerType.VirtualFolder);
        }

        ContainerType GetComboBoxContainerType(int comboBoxIndex)
        {
            // The index must be within Items; -1 or an out-of-range index throws.
            return (ContainerType)Enum.Parse(typeof(ContainerType), ralbetroObjectTypeComboBox.Items[comboBoxIndex] as String);
        }

        ContainerType GetComboBoxSelectedContainerType()
        {
            return GetComboBoxContainerType(ralbetroObjectTypeComboBox.SelectedIndex);
        }

        bool IsComboBoxItemSelectionProhibited(int index)
        {
            ContainerType type = GetComboBoxContainerType(index);
            return IsComboBoxItemSelectionProhibited(type);
        }

        /// <summary>
        /// The parent folder is looked up on every call, including once per drawn combo box item.
        /// </summary>
        bool IsComboBoxItemSelectionProhibited(ContainerType type)
        {
            Folder parent = script.GetParentFolder(conversation);

            return !ConversationModel.ConversationObjectTypeIsPermittedAsChild(parent.RalbetroActorMixerContainerType, type);
        }

        bool isEditable
        {
            get
            {
                return !conversation.IsLocked;
            }
        }

        #endregion
    }
}
