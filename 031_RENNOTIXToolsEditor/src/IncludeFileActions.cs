/*
 * Editor commands that create, open, merge or make non-sticky an include file at the selected
 * entity, each paired with a Can check that the UI can use to enable the command. Each action
 * takes the entity from the current selection and, where it changes data, runs a constraint check.
 * It then lets the document try to become modifiable, shows an error dialog if the result is
 * refused, and otherwise hands the change to DocumentCommands or DocumentActions. Creation derives
 * a new include path from where the selected entity is stored, then offers to put that file under
 * source control.
 */
using System;
using System.IO;
using System.Linq;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.Editor.Workspace;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.Selection;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Tools.UserDialog;

namespace RENNOTIX.Tools.Editor
{
    public static class IncludeFileActions
    {
        /// <summary>
        /// Exactly one entity must be selected, and it must not already be the root of its file.
        /// </summary>
        public static bool CanCreateIncludeFileAtSelection()
        {
            return EntityConstraints.IsSingleEntitySelected && !EntityConstraints.SelectedEntity.IsFileRoot;
        }

        public static void CreateIncludeFileAtSelection(EntityDocument document)
        {
            // The document must be saved before any include path is derived or any folder is
            // created.
            if (document.IsUnsaved)
            {
                Dialog.ShowError("Scene has not been saved. The scene needs to be saved before an include file can be created.");
                return;
            }

            Entity selectedEntity = EntityConstraints.SelectedEntity;
            // This call may create an Includes- folder on disk even if the constraint check below
            // then refuses. It returns ResourceID.Empty when the entity is in neither a saved file
            // nor an include file.
            ResourceID newIncludeFile = GetNewIncludeFileName(selectedEntity);

            ConstraintResult constraintResult = IncludeFileConstraints.CheckCreateIncludeFileConstraint(selectedEntity, newIncludeFile, null);
            // Only the result returned by TryEnsureModifiable decides whether the include is
            // created, so both the constraint check and the document's modifiability can refuse
            // it.
            constraintResult = document.TryEnsureModifiable(constraintResult);
            if (!constraintResult.IsAllowed)
            {
                Dialog.ShowError(String.Format("Cannot create include file at selection:\n\n{0}", constraintResult.ErrorText));
                return;
            }

            DocumentCommands.CreateInclude(document, selectedEntity, newIncludeFile);

            bool fileAdded;
            RENNOTIX.Tools.Services.ISourceControlService sourceControlService = ServiceManager.Instance.GetServiceInstance<RENNOTIX.Tools.Services.ISourceControlService>();
            // This runs only after the include has been created, and the fileAdded outcome is not
            // used.
            sourceControlService.TryEnsureResourceUnderSourceControl(newIncludeFile, "Add " + newIncludeFile + " to Perforce?", out fileAdded);
        }

        public static bool CanMergeIncludeFileAtSelection(EntityDocument document)
        {
            if (document != null && EntityConstraints.IsSingleEntitySelected)
            {
                Entity entity = EntityConstraints.SelectedEntity;
                // Merging is limited to include roots in this document's scene, and never applies
                // to the include this document is itself editing.
                if (entity.IsIncludeRoot && entity.Scene == document.SceneEntity && !IsActiveIncludeFile(document, entity))
                    return true;
            }
            return false;
        }

        public static bool CanOpenIncludeFileAtSelection(EntityDocument document)
        {
            if (document != null && EntityConstraints.IsSingleEntitySelected)
            {
                Entity entity = EntityConstraints.SelectedEntity;
                // Unlike merging, opening does not require the include to belong to this
                // document's scene.
                if(entity.IsIncludeRoot && !IsActiveIncludeFile(document, entity))
                    return true;
            }
            return false;
        }

        public static void OpenIncludeFileAtSelection(EntityDocument document)
        {
            Entity entity = SelectionManager.Instance.GetMainSelection<Entity>().FirstOrDefault();
            if (entity != null)
            {
                ResourceID includeFile = entity.StoredInResource.Root;
                string includeFilePath = ResourceDatabase.Instance.ConvertResourceIDToFilePath(includeFile);
                // A path missing on disk means the include has not yet been saved, so no document
                // is opened.
                if (!File.Exists(includeFilePath))
                {
                    Dialog.ShowError("The include file has never been saved, and so does not exist on disk.\nYou must save the scene before the include file can be opened.");
                    return;
                }

                Workspace.Workspace.Instance.OpenDocumentSafely(includeFilePath);
            }
        }

        public static bool MergeIncludeFileAtSelection(EntityDocument document)
        {
            // This relies on CanMergeIncludeFileAtSelection having confirmed a single selected
            // entity.
            Entity entity = SelectionManager.Instance.GetMainSelection<Entity>().First();
            if (!entity.IsIncludeRoot)
            {
                Dialog.ShowError("Cannot merge include - entity is not an include root");
                return false;
            }

            string confirmPrompt = "Merge include file? The contents of '{0}' will be merged into '{1}'";
            // The first name is the include being merged, and the second is the resource of the
            // entity's parent, which receives the contents.
            confirmPrompt = String.Format(confirmPrompt, entity.StoredInResource.CharacteristicName, entity.Parent.StoredInResource.CharacteristicName);
            if (Dialog.Confirm(confirmPrompt))
            {
                ConstraintResult constraintResult = IncludeFileConstraints.CheckMergeIncludeFileConstraint(entity, null);
                // The method returns true only when the user confirms, the merge constraint passes
                // and TryEnsureMergeIncludeFiles allows it; declining the prompt returns false.
                constraintResult = DocumentActions.TryEnsureMergeIncludeFiles(document, new Entity[] {entity}, constraintResult);
                if (!constraintResult.IsAllowed)
                    Dialog.ShowError(constraintResult.ErrorText);
                return constraintResult.IsAllowed;
            }
            return false;
        }

        public static bool CanMakeIncludeFileNonStickyAtSelection(EntityDocument document)
        {
            if (document != null && SelectionManager.Instance.GetMainSelection<Entity>().IsSingle())
            {
                Entity entity = SelectionManager.Instance.GetMainSelection<Entity>().First();
                // Only sticky include roots in this document's scene qualify, excluding the
                // include being edited.
                if (entity.IsStickyIncludeRoot && entity.Scene == document.SceneEntity && !IsActiveIncludeFile(document, entity))
                    return true;
            }
            return false;
        }

        public static void MakeIncludeFileNonStickyAtSelection(EntityDocument document)
        {
            Entity entity = SelectionManager.Instance.GetMainSelection<Entity>().First();
            // This guards against the selection changing after the Can check, and returns silently
            // without a dialog.
            if (!entity.IsStickyIncludeRoot)
                return;

            string confirmPrompt = String.Format("Are you sure you want to make '{0}' non-sticky?\nThis will break any other scenes currently using this sticky include file.", entity.StoredInResource);
            if (!Dialog.Confirm(confirmPrompt))
                return;

            ConstraintResult constraintResult = IncludeFileConstraints.CheckMakeIncludeFileNonStickyConstraint(entity, null);
            constraintResult = document.TryEnsureModifiable(constraintResult);
            if (!constraintResult.IsAllowed)
            {
                Dialog.ShowError(String.Format("Cannot make include file non-sticky '{0}': \n\n{1}", entity.StoredInResource, constraintResult.ErrorText));
                return;
            }

            // The sticky flag is cleared through DocumentCommands on the include file that stores
            // the entity.
            DocumentCommands.SetIncludeFileSticky(document, (IncludeFile)entity.StorageManager, false);
        }

        public static bool IsActiveIncludeFile(EntityDocument document, Entity entity)
        {
            // An include root is active when the document's main resource is that root's own
            // resource, meaning the document is editing that include.
            return (entity.IsIncludeRoot && entity.StoredInResource == document.MainResource);
        }

        /// <summary>
        /// The new path is built from the file that holds the entity. For a saved container
        /// Scenes\Level.scene and entity path A\B, the result is
        /// Scenes\Includes-Level\A__B.include.
        /// </summary>
        private static ResourceID GetNewIncludeFileName(Entity selectedEntity)
        {
            string newFile;
            ResourceID containerResource = ((EntityFile)selectedEntity.ContainingBrickFile).ResourceID;
            if (!containerResource.IsEmpty)
            {
                string containerPath = ResourceDatabase.Instance.ConvertResourceIDToFilePath(containerResource);
                string containingFolder = Path.GetDirectoryName(containerPath);
                string includeFolderName = "Includes-" + Path.GetFileNameWithoutExtension(containerPath);
                string includeFolderPath = Path.Combine(containingFolder, includeFolderName);
                if(!Directory.Exists(includeFolderPath))
                {
                    Directory.CreateDirectory(includeFolderPath);
                }
                // Backslashes in the entity path become double underscores, so the whole hierarchy
                // fits in one file name.
                String includeFilenameWithSpacesAsPeriods = selectedEntity.Path.Replace("\\", "__") + ".include";
                newFile = Path.Combine(includeFolderPath, includeFilenameWithSpacesAsPeriods);
            }
            else
            {
                // When the containing file has no resource and the entity is not stored in an
                // include file, there is nowhere to derive a name from.
                if ((selectedEntity.StorageManager as IncludeFile) == null)
                {
                    return ResourceID.Empty;
                }

                IncludeFile parentIncludeFile = (IncludeFile)selectedEntity.StorageManager;

                containerResource = ((EntityFile)parentIncludeFile).ResourceID;

                string containerPath = ResourceDatabase.Instance.ConvertResourceIDToFilePath(containerResource);
                // Only the part of the path below the parent include's root is used, so names stay
                // relative to that include.
                string includeFilenameWithSpacesAsPeriods = selectedEntity.PathTo(parentIncludeFile.RootEntity).Replace("\\", "__");

                string containingFolder = Path.GetDirectoryName(containerPath);
                string filename = Path.GetFileNameWithoutExtension(containerPath);
                // A nested include goes beside its parent include and is prefixed by the parent's
                // file name. For a parent X\Level__A.include and a relative path C, the result is
                // X\Level__A__C.include.
                newFile = String.Format("{0}\\{1}__{2}.include", containingFolder, filename, includeFilenameWithSpacesAsPeriods);
            }

            // The built disk path is converted back into the resource identifier that the
            // constraint check and DocumentCommands use.
            return ResourceDatabase.Instance.ConvertFilePathToResourceID(newFile);
        }
    }

}
