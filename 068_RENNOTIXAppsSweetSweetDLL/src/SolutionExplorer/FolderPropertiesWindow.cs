/*
 * Shows and edits one folder's settings in a modal dialog: the Ralbetro container type with its
 * actor-mixer and play-event flags, sound-definition enablement and fallback, and, for template
 * folders and template target roots, template targets and character classes. The constructor
 * builds the designer controls, then hooks owner-drawing of the type combo box to
 * IsComboBoxItemSelectionProhibited, then stores script and folder, and only then calls
 * InitControlStates, which fills every control from the folder and removes the tabs that do not
 * apply to its kind. Edits stay in the controls until OK, when ApplyProperties writes them back
 * and, for template folders and target roots, syncs through the solution explorer. The checkbox
 * and combo handlers call UpdateSoundDefinitionsUI so the sound-definition group always reflects
 * the current control values.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

using RENNOTIX.Apps.Sweet.SweetDLL.Core;
using RENNOTIX.Apps.Sweet.SweetDLL.SoundDefinitions;
using RENNOTIX.Apps.Sweet.SweetDLL.Ralbetro;

using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Apps.Sweet.SweetDLL.SolutionExplorer
{
    public partial class FolderPropertiesWindow : Form
    {
        public FolderPropertiesWindow(SolutionExplorer solutionExplorer, RENNOTIX.Apps.Sweet.SweetDLL.Core.Folder folder, ScriptModel script)
        {
            this.solutionExplorer = solutionExplorer;

            InitializeComponent();

            // The custom drawer is given the prohibition test so items the parent folder's type
            // does not permit can be drawn differently; that test reads script and folder, which
            // are assigned just below, before the dialog is shown.
            this.comboBoxCustomDraw = new ComboBoxCustomDraw(this.IsComboBoxItemSelectionProhibited);
            this.ralbetroObjectTypeComboBox.DrawItem += new DrawItemEventHandler(comboBoxCustomDraw.DrawItem);

            this.script = script;
            this.folder = folder;
            this.Text = String.Format("Folder Properties [{0}]", folder.Name);

            InitControlStates();
        }

        private void InitControlStates()
        {
            // The title shows only the folder name, while this box shows the full logical path
            // from the script.
            this.nameTextBox.Text = script.GetLogicalPath(folder);

            this.actorMixerCheckBox.Visible = true;
            this.playEventCheckBox.Visible = true;

            this.soundDefinitionsCheckBox.Visible = true;
            // This enabled state can be overwritten later by UpdateSoundDefinitionsUI, which
            // returns early for locked folders, so a locked folder's checkbox is never re-enabled
            // there.
            this.soundDefinitionsCheckBox.Enabled = this.IsEditable;
            this.soundDefinitionsCheckBox.Checked = folder.HasSoundDefinitions;

            bool isTemplateTargetFolder = (folder is TemplateTargetFolder);
            // Template target folders take their Ralbetro settings through template sync, so the
            // group is disabled for them.
            this.ralbetroGroupBox.Enabled = this.IsEditable && (!isTemplateTargetFolder);

            // Items are the enum names as text; GetComboBoxContainerType parses them back with
            // Enum.Parse, so the item text must stay exactly the enum member name.
            foreach (ContainerType type in Folder.FolderObjectTypes)
            {
                this.ralbetroObjectTypeComboBox.Items.Add(type.ToString());
            }
            // Setting SelectedItem raises ralbetroObjectTypeComboBox_SelectedIndexChanged, which
            // reads folder and script. Those fields must be assigned before InitControlStates
            // runs.
            this.ralbetroObjectTypeComboBox.SelectedItem = folder.RalbetroActorMixerContainerType.ToString();
            // These run after the selection handler has already merged the checkbox states, so the
            // dialog opens showing the folder's stored flags rather than the merged ones.
            this.actorMixerCheckBox.Checked = folder.RalbetroActorMixer.ShouldExist;
            this.playEventCheckBox.Checked = folder.RalbetroPlayEvent.ShouldExist;

            if (folder is TemplateFolder)
            {
                if (folder is TemplateRootFolder)
                {
                    tabControl.Controls.Remove(characterClassesTab); // Template root folders don't set the classes they implement, so there's nothing to do in this tab.

                    // Template root folders edit their class list on the Template tab instead,
                    // through characterClassesListBox and the Add and Delete buttons.
                    Template template = (folder as TemplateRootFolder).Template;

                    this.templateTextBox.Text = this.script.GetLogicalPath(template);
                    this.templateTargetsListBox.Items.AddRange(template.TargetPaths.ToArray());

                    // Delete stays disabled until exactly one class is selected in the list.
                    this.deleteCharacterClassButton.Enabled = false;
                    foreach (var characterClassName in template.CharacterClasses)
                    {
                        this.characterClassesListBox.Items.Add(characterClassName);
                    }
                }
                else // Template subfolder or conversation
                {
                    tabControl.Controls.Remove(templateTab);

                    // Only direct children of a template root keep the Character Classes tab;
                    // deeper subfolders and conversations lose it.
                    if (script.GetParentFolder(folder) is TemplateRootFolder)
                    {
                        characterClassesSelectionControl.SelectionGroupBoxTitle = "Valid for classes";
                    }
                    else
                    {
                        tabControl.Controls.Remove(characterClassesTab);
                    }
                }
            }
            else if (folder is TemplateTargetFolder) // Target subfolders are the same as regular folders, so we don't step into this block for the sub-level case.
            {
                tabControl.Controls.Remove(templateTab);
                if (folder is TemplateTargetRootFolder)
                {
                    characterClassesSelectionControl.SelectionGroupBoxTitle = "Implements classes";
                }
                else
                {
                    tabControl.Controls.Remove(characterClassesTab);
                }
            }
            else
            {
                tabControl.Controls.Remove(templateTab);
                tabControl.Controls.Remove(characterClassesTab);
            }

            // The fallback list holds every other folder that has sound definitions, so a folder
            // cannot choose itself as fallback.
            List<string> soundDefFolderNames = new List<string>();
            foreach (var soundDefFolder in SoundDefinitionOperations.GetAllFoldersWithSoundDefinitions(script).Where(fm => fm != folder))
            {
                soundDefFolderNames.Add(soundDefFolder.Name);
            }

            // Names are sorted before "<None>" is inserted, so "<None>" always stays at index 0
            // whatever its alphabetical place; for folders "B" and "A" the items become "<None>",
            // "A", "B". ApplyProperties treats index 0 as no fallback.
            soundDefFolderNames.Sort();
            this.fallbackSoundDefinitionComboBox.Items.Add("<None>");
            this.fallbackSoundDefinitionComboBox.Items.AddRange(soundDefFolderNames.Cast<Object>().ToArray());
            this.fallbackSoundDefinitionComboBox.SelectedIndex = 0;
            this.fallbackSoundDefinitionNotFoundAlertIcon.Visible = false;
            // A saved fallback name is shown only when this folder is its own sound-definition
            // root; other folders open with "<None>".
            if (SoundDefinitionOperations.FindSoundDefinitionRootFolder(script, folder) == folder)
            {
                if (folder.FallbackSoundDefinitionName != null)
                {
                    var soundDefIndex = this.fallbackSoundDefinitionComboBox.Items.IndexOf(folder.FallbackSoundDefinitionName);
                    // The stored name no longer matches any folder with sound definitions, so
                    // "<None>" is kept and the warning icon with a tooltip naming the missing
                    // fallback is shown until the user changes the selection.
                    if (soundDefIndex == -1)
                    {
                        this.fallbackSoundDefinitionComboBox.SelectedIndex = 0;
                        this.fallbackSoundDefinitionNotFoundAlertIcon.Image = SystemIcons.Warning.ToBitmap();
                        this.fallbackSoundDefinitionNotFoundAlertIcon.Visible = true;
                        this.fallbackSoundDefinitionNotFoundAlertIconToolTip.SetToolTip(this.fallbackSoundDefinitionNotFoundAlertIcon, $"Couldn't find fallback sound definition '{folder.FallbackSoundDefinitionName}'");
                    }
                    else
                    {
                        this.fallbackSoundDefinitionComboBox.SelectedIndex = soundDefIndex;
                    }
                }
            }

            // Run once all controls are populated so the sound-definition group reflects the final
            // checkbox and combo states.
            UpdateOKButtonTitle();
            UpdateSoundDefinitionsUI();

            // The heading is the display name that script.SupportedLanguages maps the active
            // language code to; the statistics cover every conversation under this folder,
            // recursively.
            this.statisticsControl.TitleLabel.Text = $"{script.SupportedLanguages[Settings.ActiveLanguageCode]}:";
            this.updateStatisticsTask = this.statisticsControl.UpdateStatisticsAsync(script.GetChildConversationsRecursive(folder), Settings.ActiveLanguageCode, Settings.ActiveLanguageName, script.DefaultLanguageCode);
        }

        private void OKButton_Click(object sender, EventArgs e)
        {
            // If ApplyProperties throws, DialogResult is never set and the dialog stays open.
            ApplyProperties(script);
            this.DialogResult = DialogResult.OK;
        }

        private void ApplyProperties(ScriptModel script)
        {
            // The type is only rewritten when the selection differs from the stored type, because
            // SetActorMixerContainerType can cascade changes into child folders and conversations.
            if ((String)this.ralbetroObjectTypeComboBox.SelectedItem != folder.RalbetroActorMixerContainerType.ToString())
            {
                var requestedType = GetComboBoxSelectedContainerType();
                SetActorMixerContainerType(script, this.folder, requestedType);
            }

            // Written after the type change, so this folder's actor-mixer flag ends up as the
            // checkbox value; the selection handler has already unchecked it for types other than
            // WorkUnit and VirtualFolder.
            this.folder.RalbetroActorMixer.ShouldExist = this.actorMixerCheckBox.Checked;
            this.folder.RalbetroPlayEvent.ShouldExist = this.playEventCheckBox.Checked;
            if (this.fallbackSoundDefinitionComboBox.SelectedIndex == 0)
            {
                folder.FallbackSoundDefinitionName = null;
            }
            else
            {
                folder.FallbackSoundDefinitionName = this.fallbackSoundDefinitionComboBox.SelectedItem.ToString();
            }

            this.folder.HasSoundDefinitions = this.soundDefinitionsCheckBox.Checked;

            // Both collectors are filled by the sync calls below and shown only at the end, after
            // every change has been made.
            var journal = new ConversationCreateDeleteJournal();
            var errorList = new ErrorList();

            if (folder is TemplateFolder)
            {
                bool isEditingSpecificFolder = false;

                if (folder is TemplateRootFolder)
                {
                    var templateRootFolder = (TemplateRootFolder)folder;
                    var selectedCharacterClasses = characterClassesListBox.Items.Cast<String>().ToHashSet();
                    // Except is evaluated lazily against the template's current classes, so the
                    // loop must finish before the set is replaced below. With old classes A, B, C
                    // and list A, C, D, only B is removed from descendants and target roots; D is
                    // added just by the assignment.
                    var classesToRemove = templateRootFolder.Template.CharacterClasses.Except(selectedCharacterClasses);
                    foreach (var classToRemove in classesToRemove)
                    {
                        foreach (var folderChild in script.GetChildProjectItemsRecursive(folder))
                        {
                            if (folderChild is TemplateSubFolder) { ((TemplateSubFolder)folderChild).RemoveCharacterClass(classToRemove); }
                            else if (folderChild is TemplateConversationModel) { ((TemplateConversationModel)folderChild).RemoveCharacterClass(classToRemove); }
                        }
                        foreach (var targetFolder in templateRootFolder.Template.GetTargetRootFolders(script))
                        {
                            targetFolder.RemoveCharacterClass(classToRemove);
                        }
                    }
                    // ToHashSet collapses any duplicate names from the list box.
                    templateRootFolder.Template.CharacterClasses = selectedCharacterClasses;
                }
                else
                {
                    // Classes chosen for a direct child of the template root are copied to every
                    // descendant, so the whole subtree shares the same valid classes.
                    if (script.GetParentFolder(folder) is TemplateRootFolder)
                    {
                        isEditingSpecificFolder = true;
                        var selectedClasses = this.characterClassesSelectionControl.SelectedClasses;
                        (folder as TemplateSubFolder).ValidCharacterClasses = selectedClasses;
                        foreach (ITemplateItem projectItem in script.GetChildProjectItemsRecursive(folder))
                        {
                            if (projectItem is TemplateSubFolder) { ((TemplateSubFolder)projectItem).ValidCharacterClasses = selectedClasses; }
                            else if (projectItem is TemplateConversationModel) { ((TemplateConversationModel)projectItem).ValidCharacterClasses = selectedClasses; }
                            else { G2Debug.Fail("Unrecognized class"); }
                        }
                    }
                }

                // When a direct child was edited, syncing starts from its parent template root
                // rather than from the child itself; otherwise the edited template folder is the
                // sync source.
                var templateFolder = folder as TemplateFolder;
                if (isEditingSpecificFolder)
                {
                    templateFolder = script.GetParentFolder(folder) as TemplateFolder;
                }
                this.solutionExplorer.SyncTemplateToTargets(templateFolder, errorList, journal);
            }
            else if (folder is TemplateTargetRootFolder)
            {
                // A target root stores which classes it implements, then pulls its contents from
                // its template.
                var targetFolder = (TemplateTargetRootFolder)folder;
                targetFolder.ImplementsCharacterClasses = this.characterClassesSelectionControl.SelectedClasses;

                this.solutionExplorer.SyncTargetFromTemplate(targetFolder, errorList, journal);
            }

            errorList.ShowIfNonEmpty("The following issues were found while propagating to targets:", "Issues found");
            journal.ShowIfNonEmpty();
        }

        /// <summary>
        /// Keeps the rule that an actor-mixer exists only on WorkUnit or VirtualFolder types.
        /// Switching to any other type clears this folder's actor-mixer and forces descendants to
        /// RandomContainer: a child folder that is a WorkUnit, VirtualFolder, or has an actor-mixer
        /// is converted recursively, and a child conversation that is a WorkUnit or VirtualFolder
        /// is retyped. For example, a folder changed to RandomContainer with a WorkUnit child that
        /// holds a VirtualFolder grandchild turns both descendants into RandomContainer.
        /// </summary>
        private static void SetActorMixerContainerType(ScriptModel script, Folder folder, ContainerType requestedType)
        {
            if (folder.RalbetroActorMixer.ShouldExist &&
                requestedType != ContainerType.WorkUnit &&
                requestedType != ContainerType.VirtualFolder)
            {
                folder.RalbetroActorMixer.ShouldExist = false;
            }

            folder.RalbetroActorMixerContainerType = requestedType;

            if (requestedType != ContainerType.WorkUnit && requestedType != ContainerType.VirtualFolder)
            {
                foreach (var childFolder in script.GetChildFolders(folder))
                {
                    var childFolderType = childFolder.RalbetroActorMixerContainerType;
                    if (childFolderType == ContainerType.WorkUnit || childFolderType == ContainerType.VirtualFolder || childFolder.RalbetroActorMixer.ShouldExist)
                    {
                        SetActorMixerContainerType(script, childFolder, ContainerType.RandomContainer);
                    }
                }

                foreach (var child in script.GetChildConversations(folder))
                {
                    var childType = child.RalbetroActorMixerContainerType;
                    if (childType == ContainerType.WorkUnit || childType == ContainerType.VirtualFolder)
                    {
                        child.RalbetroActorMixerContainerType = ContainerType.RandomContainer;
                    }
                }
            }
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        private void templateTargetsListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A null selection means the list was cleared or deselected, so there is nothing to
            // navigate to.
            if (this.templateTargetsListBox.SelectedItem != null)
            {
                string logicalName = this.templateTargetsListBox.SelectedItem as string;

                // Selects the target's node in the solution tree and scrolls it into view; the
                // dialog itself is unchanged.
                Folder targetFolder = script.GetFolderByLogicalPath(logicalName);
                TreeNode node = this.solutionExplorer.FindTreeNodeForItem(targetFolder);
                node.TreeView.SelectedNode = node;
                node.EnsureVisible();
            }
        }

        private void ralbetroObjectTypeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // We should never automatically choose a prohibited type. But, in case we mess up someplace:
            if (this.IsComboBoxItemSelectionProhibited(this.ralbetroObjectTypeComboBox.SelectedIndex))
            {
                // Restoring the stored type re-raises this handler for the restored item before
                // the rest of this call runs.
                this.ralbetroObjectTypeComboBox.SelectedItem = folder.RalbetroActorMixerContainerType.ToString();
            }

            var requestedType = this.GetComboBoxSelectedContainerType();

            // WorkUnit and VirtualFolder allow an actor-mixer but not a play event; every other
            // type is the reverse.
            bool validParent = (requestedType == ContainerType.WorkUnit || requestedType == ContainerType.VirtualFolder);
            this.actorMixerCheckBox.Enabled = validParent && this.IsEditable;
            this.playEventCheckBox.Enabled = !validParent && this.IsEditable;

            // A flag is kept if it is checked or stored on the folder, and cleared when the type
            // forbids it. Switching WorkUnit to RandomContainer to WorkUnit unchecks play event,
            // then checks it again on the next switch if the folder stores it.
            this.actorMixerCheckBox.Checked = validParent && (this.actorMixerCheckBox.Checked || folder.RalbetroActorMixer.ShouldExist);
            this.playEventCheckBox.Checked = !validParent && (this.playEventCheckBox.Checked || folder.RalbetroPlayEvent.ShouldExist);
        }

        private ContainerType GetComboBoxContainerType(int comboBoxIndex)
        {
            // The index must point at an existing item; the result is the enum member whose name
            // matches that item's text.
            return (RENNOTIX.Apps.Sweet.SweetDLL.Ralbetro.ContainerType)Enum.Parse(typeof(RENNOTIX.Apps.Sweet.SweetDLL.Ralbetro.ContainerType), this.ralbetroObjectTypeComboBox.Items[comboBoxIndex] as String);
        }

        private ContainerType GetComboBoxSelectedContainerType()
        {
            return GetComboBoxContainerType(ralbetroObjectTypeComboBox.SelectedIndex);
        }

        // Returns true if the given index into our combobox is a type that we should prohibit selecting (based on the parent folder's state).
        private bool IsComboBoxItemSelectionProhibited(int index)
        {
            // A folder with no parent may take any type.
            var parentFolder = script.GetParentFolder(folder);
            if (parentFolder == null) { return false; }

            var comboBoxType = GetComboBoxContainerType(index);
            return !Folder.FolderObjectTypeIsPermittedAsChild(comboBoxType, parentFolder.RalbetroActorMixerContainerType);
        }

        private void soundDefinitionsCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            UpdateSoundDefinitionsUI();
        }

        /// <summary>
        /// Derives the group's state from the nearest sound-definition root. With a root at or
        /// above the folder, the fallback UI shows, except when this folder is the root and its
        /// checkbox is unchecked. Without a root, both flags follow the checkbox. A descendant of a
        /// root with play event unchecked gets a disabled group and "No event for this folder."
        /// </summary>
        private void UpdateSoundDefinitionsUI()
        {
            // Locked and template folders get a fully disabled group and skip all the states
            // below.
            if (folder.IsLocked || folder is TemplateFolder)
            {
                soundDefinitionsGroupBox.Enabled = false;
                return;
            }

            bool isFallbackFolder = false;
            bool showsFallbackUi = false;

            var findSoundDefinitionRootFolder = SoundDefinitionOperations.FindSoundDefinitionRootFolder(script, folder);
            if (findSoundDefinitionRootFolder != null)
            {
                showsFallbackUi = true;
                if (folder == findSoundDefinitionRootFolder)
                {
                    if (soundDefinitionsCheckBox.Checked)
                    {
                        isFallbackFolder = true;
                    }
                    else
                    {
                        showsFallbackUi = false;
                    }
                }
            }
            else
            {
                showsFallbackUi = soundDefinitionsCheckBox.Checked;
                isFallbackFolder = soundDefinitionsCheckBox.Checked;
            }

            if (showsFallbackUi && !isFallbackFolder && !this.playEventCheckBox.Checked)
            {
                this.soundDefinitionsGroupBox.Enabled = false;
                this.soundDefinitionsFallbackStateLabel.Text = "No event for this folder.";
                return;
            }
            else
            {
                this.soundDefinitionsGroupBox.Enabled = true;
            }

            if (!showsFallbackUi)
            {
                this.fallbackSoundDefinitionComboBox.Enabled = soundDefinitionsCheckBox.Checked;
                this.fallbackSoundDefinitionLabel.Enabled = soundDefinitionsCheckBox.Checked;
                soundDefinitionsCheckBox.Enabled = true;
                soundDefinitionsFallbackStateLabel.Text = "No sound definitions for this folder.";
            }
            else if (isFallbackFolder)
            {
                this.fallbackSoundDefinitionComboBox.Enabled = soundDefinitionsCheckBox.Checked;
                this.fallbackSoundDefinitionLabel.Enabled = soundDefinitionsCheckBox.Checked;
                soundDefinitionsCheckBox.Enabled = true;

                soundDefinitionsFallbackStateLabel.Text = "Root sound definition folder.";
            }
            else
            {
                // A descendant of a root cannot set its own definitions or fallback here; the
                // label reports what FindFallback and ShouldFallback return for it.
                this.fallbackSoundDefinitionComboBox.Enabled = false;
                this.fallbackSoundDefinitionLabel.Enabled = false;
                soundDefinitionsCheckBox.Enabled = false;

                var fallback = SoundDefinitionOperations.FindFallback(script, folder);
                if (fallback != null)
                {
                    if (SoundDefinitionOperations.ShouldFallback(script, folder))
                    {
                        soundDefinitionsFallbackStateLabel.Text = $"Falls back to {fallback.Name}.";
                    }
                    else
                    {
                        soundDefinitionsFallbackStateLabel.Text = $"Overrides {fallback.Name}.";
                    }
                }
                else
                {
                    soundDefinitionsFallbackStateLabel.Text = "No fallback found.";
                }
            }
        }

        private void fallbackSoundDefinitionComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Any new selection replaces the missing fallback name, so the warning no longer
            // applies.
            if (fallbackSoundDefinitionNotFoundAlertIcon.Visible)
            {
                fallbackSoundDefinitionNotFoundAlertIcon.Visible = false;
            }
            UpdateSoundDefinitionsUI();
        }

        private void playEventCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Whether play event is checked decides if a descendant's sound-definition group is
            // enabled.
            UpdateSoundDefinitionsUI();
        }

        private void addCharacterClassButton_Click(object sender, EventArgs e)
        {
            var currentNames = characterClassesListBox.Items.Cast<String>().ToList();
            // The dialog receives the names already in the list; a new name only changes the list,
            // and the template is updated on OK.
            var nameDialog = new NameDialog.NameDialog(currentNames.Cast<String>()) { Text = "Character Class Name" };
            var result = nameDialog.ShowDialog();
            if (result == DialogResult.OK)
            {
                characterClassesListBox.Items.Add(nameDialog.NewName);
            }
        }

        private void deleteCharacterClassButton_Click(object sender, EventArgs e)
        {
            // Clearing the selection leaves Delete disabled through the selection handler, which
            // needs exactly one selected item.
            characterClassesListBox.Items.Remove(characterClassesListBox.SelectedItem);
            characterClassesListBox.SelectedIndices.Clear();
        }

        private void characterClassesListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            deleteCharacterClassButton.Enabled = (characterClassesListBox.SelectedItems.Count == 1);
        }

        private void tabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The selection control is filled from the template's classes and the folder's stored
            // selection each time this tab is chosen, not when the dialog opens.
            if (tabControl.SelectedTab == characterClassesTab)
            {
                if (folder is TemplateSubFolder)
                {
                    var templateSubFolder = (TemplateSubFolder)folder;
                    var template = script.GetTemplate(templateSubFolder);
                    this.characterClassesSelectionControl.Setup(template.CharacterClasses, templateSubFolder.ValidCharacterClasses);

                }
                else if (folder is TemplateTargetRootFolder)
                {
                    var targetFolder = (TemplateTargetRootFolder)folder;
                    var template = script.GetTemplate(targetFolder);

                    this.characterClassesSelectionControl.Setup(template.CharacterClasses, targetFolder.ImplementsCharacterClasses);
                }
            }
        }

        private void UpdateOKButtonTitle()
        {
            // Template folders show "Propagate" because OK also syncs their changes to the
            // template targets.
            if (folder is TemplateFolder)
            {
                this.OKButton.Text = "Propagate";
            }
            else
            {
                this.OKButton.Text = "OK";
            }
        }

        private bool IsEditable
        {
            get
            {
                // Drives which controls can be changed; a locked folder opens read-only.
                return !(this.folder.IsLocked);
            }
        }

        /// <summary>
        /// Used for syncing templates and targets and for finding tree nodes of target folders.
        /// </summary>
        private readonly SolutionExplorer solutionExplorer;
        private Folder folder;
        private ScriptModel script;
        /// <summary>
        /// Holds the drawing helper whose DrawItem handler is attached to the type combo box.
        /// </summary>
        private ComboBoxCustomDraw comboBoxCustomDraw;
        /// <summary>
        /// Holds the statistics task started when the dialog opens.
        /// </summary>
        private Task updateStatisticsTask;
    }



}
