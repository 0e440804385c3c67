/*
 * Carries out the brick commands against the workspace's current document: creating, loading and
 * unloading bricks, checking them out from source control, and adding or removing references from
 * one brick file to others. Each action first runs BrickFileConstraints or
 * BrickValidationConstraints checks, in most paths passes the result through the document's
 * TryEnsureModifiable, shows the error text in a dialog when the action is not allowed, and only
 * then calls DocumentCommands. Create and browse share a file-dialog helper that loops until it
 * gets an acceptable .brick path or the user cancels. Load and unload clear the command context
 * after changing the document.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using RENNOTIX.Editor.EntityCommands;

using RENNOTIX.Tools.CommandSystem;

using RENNOTIX.Tools.G2Utility;

using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.Tools.Editor.Workspace;

using RENNOTIX.Tools.Services;

using RENNOTIX.Tools.Resource;

using RENNOTIX.ToolsBase.Model.PluginServices;

using RENNOTIX.Tools.UserDialog;

namespace RENNOTIX.Apps.Editor.View.Bricks
{
   public static class BrickViewActions
   {
      public static
         void
            CreateEmptyBrick()
      {
         // Creation stops silently when the dialog returns an empty ID, and with an error dialog
         // when either constraint check fails.
         if(VerifyCreateOrLoadBrick())
         {
            // false selects the save dialog, so a new file name can be typed.
            var resourceId
               = OpenBrickFileDialog(false, "Create brick");

            if(resourceId.IsEmpty)
            {
               return;
            }

            if(VerifyBrickResourcesToAdd(new[] {resourceId}))
            {
               // The brick is created before the source-control step, and nothing here undoes the
               // creation whatever that step returns.
               DocumentCommands.CreateEmptyBrick(
                  Document,
                  resourceId);

               bool checkedOut;
               ISourceControlService sourceControlService
                  = ServiceManager
                     .Instance
                     .GetServiceInstance<ISourceControlService>();

               var description
                  = "Add " + resourceId + " to Perforce?";

               // Asks the source-control service to put the new resource under control, passing a
               // description that names the resource.
               sourceControlService.TryEnsureResourceUnderSourceControl(
                  resourceId, 
                  description,
                  out checkedOut);
            }
         }
      }

      public static
         void
            BrowseForBrick()
      {
         if(VerifyCreateOrLoadBrick())
         {
            // true selects the open dialog, which picks an existing file.
            var resourceId
               = OpenBrickFileDialog(true, "Load brick");

            if(resourceId.IsEmpty)
            {
               return;
            }

            LoadBrickFileInternal(new[] {resourceId});
         }
      }

      public
         static
            bool
               CheckOutBricks(
                  IEnumerable<BrickFile> bricks)
      {
         // Only read-only files are sent for checkout; writable files are skipped.
         var brickFilesToCheckOut
            = bricks.Where
               (
                  b =>
                     b.IsReadOnly
               ).ToList();

         var sourceControlService
            = ServiceManager
               .Instance
               .GetServiceInstance<ISourceControlService>
                  ();

         var resourceIds
            = from
                  b in
                     brickFilesToCheckOut
               select
                  b.ResourceID;

         var checkoutResult
            = sourceControlService.TryCheckOutEntityFiles
               (
                  resourceIds
               );

         // Any result other than PartiallySucceeded or Failed is treated as success.
         switch(checkoutResult)
         {
            case CheckoutState.PartiallySucceeded :
            case CheckoutState.Failed :
            {
               // Names every brick passed in, not only the read-only ones that were attempted: for
               // bricks A (read-only) and B, a failure on A reports "A, B".
               var commaSeparatedCheckoutTargets
                  = string.Join
                     (
                        ", ",
                        from
                           b in
                              bricks
                        select
                           b.Name
                     );
               
               Dialog.ShowError
                  (
                     string.Format
                        (
                           "Checkout of bricks {0} failed.",
                           commaSeparatedCheckoutTargets
                        ));

               return false;
            }
            default :
            {
               // Refreshes the resource state of each file that was sent for checkout.
               foreach(var brickFile in brickFilesToCheckOut)
               {
                  brickFile.UpdateResourceState();
               }

               return true;
            }
         }
      }

      public
         static
            void
               LoadBricks(
                  IEnumerable<ResourceID> resourceIds)
      {
         // Same gate as BrowseForBrick, for callers that already hold resource IDs.
         if(VerifyCreateOrLoadBrick())
         {
            LoadBrickFileInternal(resourceIds);
         }
      }

      public
         static
            void
               UnloadBricks(
                  IEnumerable<BrickFile> brickFilesEnumerable)
      {
         // Materialized so the constraint check and the unload act on the same set of files.
         var brickFiles
            = brickFilesEnumerable.ToArray();

         var result
            = BrickFileConstraints
               .CheckUnloadBricksConstraint
               (
                  Document.MainFile,
                  Document.SceneEntity,
                  brickFiles,
                  null
               );

         // Constraint failures show their error text, while a TryEnsureModifiable refusal below
         // ends the action without a dialog.
         if(!result.IsAllowed)
         {
            Dialog.ShowError(result.ErrorText);
            return;
         }
         
         result
            = Document.TryEnsureModifiable(result);

         if(result.IsAllowed)
         {
            DocumentCommands.UnloadBricks (
               Document,
               brickFiles);

            CommandManager.ClearCommandContext();
         }
      }

      public
         static
            void
               AddBrickReferences(
                  BrickFile from,
                  IEnumerable<BrickFile> to)
      {
         var addableBricks
            = new List<BrickFile>();

         // One result is passed into and returned from every check below, and its final IsAllowed
         // and ErrorText decide the dialog that follows.
         var result
            = ConstraintResult.Initialize(null);

         foreach(var toFile in to)
         {
            result
               = BrickFileConstraints
                  .CheckAddReferenceConstraint
                  (
                     from,
                     toFile,
                     result
                  );

            // A target is kept only when the result returned for it reports no failed check; the
            // remaining targets are still checked.
            if(!result.CheckFailed)
            {
               addableBricks.Add(toFile);
            }
         }

         // The error dialog does not cancel the operation: targets that passed are still added
         // below.
         if(!result.IsAllowed)
         {
            var message
               = "The following brick references will not be added:\n"
                  + result.ErrorText;

            Dialog.ShowError(message);
         }
         
         if(addableBricks.Count > 0)
         {
            // Checked once for the source file, and only when there is something to add.
            if(VerifyReferenceModification(from))
            {
               DocumentCommands.AddBrickReferences (
                  Document,
                  from,
                  addableBricks);
            }
         }

      }

      public
         static
            void
               RemoveBrickReferences(
                  BrickFile from,
                  IEnumerable<BrickFile> to)
      {
         // Validates the removal against the scene entity and all of its descendants before
         // anything changes.
         var result
            = BrickValidationConstraints
               .CheckRemoveBrickReferencesConstraint
               (
                  Document.SceneEntity,
                  Document.SceneEntity.AllEntitiesRecursive,
                  from,
                  to,
                  null
               );

         if(!result.IsAllowed)
         {
            Dialog.ShowError(result.ErrorText);
            return;
         }
         
         if(VerifyReferenceModification(from))
         {
            DocumentCommands.RemoveBrickReferences(
               Document,
               from,
               to);
         }
      }

      public
         static
            void
               SelectEntities(
                  IEnumerable<Entity> entities)
      {
         // Scene entities are filtered out before selection.
         var selectableEntities
            = from
                  e in
                     entities
               where
                  !(e is Scene)
               select
                  e;

         CoreEntityCommands.SelectEntities (
               selectableEntities);
      }

      private
         static
            void
               LoadBrickFileInternal(
                  IEnumerable<ResourceID> resourceIds_)
      {
         // Materialized once so the emptiness check, the constraint check and the load all see the
         // same IDs.
         var resourceIds
            = resourceIds_.ToArray();

         if(VerifyBrickResourcesToAdd(resourceIds))
         {
            try
            {
               DocumentCommands.LoadBricks(
                  Document,
                  resourceIds);

               CommandManager.ClearCommandContext();
            }
            catch(EntityFileLoadException e)
            {
               // Only EntityFileLoadException becomes a dialog here; any other exception
               // propagates to the caller.
               Dialog.ShowError("Cannot load brick file.\n" + e.Message);
            }
         }
      }

      private
         static
            bool
               VerifyReferenceModification(
                  BrickFile from)
      {
         // Starts from a null result; the reference constraint and then TryEnsureModifiable must
         // both allow the change.
         var result
            = BrickFileConstraints
               .CheckReferenceModificationConstraint
               (
                  from,
                  null
               );
         
         result
            = Document.TryEnsureModifiable(result);

         if(!result.IsAllowed)
         {
            Dialog.ShowError(string.Format(
                                "Cannot modify brick references:\n{0}",
                                result.ErrorText));
            return false;
         }
         return true;
      }

      private
         static
            bool
               VerifyBrickResourcesToAdd(
                  IEnumerable<ResourceID> resourceIds)
      {
         // An empty ID list is refused without showing any dialog.
         if(resourceIds.IsEmpty())
         {
            return false;
         }

         var result
            = BrickFileConstraints
               .CheckAddBrickResourcesConstraint
               (
                  Document.MainFile,
                  Document.SceneEntity,
                  resourceIds,
                  null
               );

         result = Document.TryEnsureModifiable(result);
         
         if(!result.IsAllowed)
         {
            Dialog.ShowError(string.Format(
                                "Cannot add brick resources:\n{0}",
                                result.ErrorText));
            return false;
         }
         return true;
      }

      private
         static
            bool
               VerifyCreateOrLoadBrick()
      {
         var result
            = BrickFileConstraints
               .CheckCreateOrLoadBrickConstraint
               (
                  Document.MainFile,
                  null
               );
         
         if(!result.IsAllowed)
         {
            Dialog.ShowError(result.ErrorText);
            return false;
         }
         return true;
      }

      private
         static
            ResourceID
               OpenBrickFileDialog(
                  bool openExisting,
                  string title)
      {
         try
         {
            // Open dialog for loading, save dialog for creating; both get the same title, start
            // folder and filter.
            FileDialog fileDialog
               = openExisting ?
                  ((FileDialog) new OpenFileDialog())
                  :
                  new SaveFileDialog();

            fileDialog.Title = title;
            // Starts in the workspace's last scene folder; RestoreDirectory puts the process's
            // current directory back after the dialog closes.
            fileDialog.InitialDirectory
               = DisposableSingleton<Workspace>.Instance.LastSceneFolder;

            fileDialog.Filter = "Bricks (*.brick)|*.brick";
            fileDialog.RestoreDirectory = true;

            // Loops so the dialog reopens after an invalid name or location; Cancel ends the loop
            // and an empty ID is returned.
            while(fileDialog.ShowDialog() == DialogResult.OK)
            {
               // Compared exactly, so a name such as "Level.BRICK" is rejected even though the
               // filter shows it.
               if (Path.GetExtension(fileDialog.FileName) != ".brick")
               {
                  Dialog.ShowError("Invalid Filename\nExtension must be '.brick'.\nPlease enter a different name.");
                  continue;
               }
               if (!ResourceDatabase.IsValidResourceName(Path.GetFileNameWithoutExtension(fileDialog.FileName)))
               {
                  Dialog.ShowError("Invalid Filename\nOnly English letters, numbers, ' ', '_' are allowed.\nPlease enter a different name");
                  continue;
               }

               var resourceID
                  = Singleton<ResourceDatabase>.Instance.ConvertFilePathToResourceID(fileDialog.FileName);
               // Paths outside the folder mapped to that protocol are rejected with a message
               // naming that folder, and the dialog reopens.
               if (resourceID.ProtocolName != "assembly")
               {
                  var resourceFolder = Singleton<ResourceDatabase>.Instance.ConvertResourceIDToFilePath(new ResourceID("assembly:/"));
                  Dialog.ShowError(@"Error in brick file path. Brick files must be located under the current project's assembly folder:" + "\n" + resourceFolder);
               }
               else
               {
                  // An already loaded brick ends the dialog with an error instead of reopening it,
                  // and the empty ID below is returned.
                  if(Document.SceneEntity.IsBrickRegistered(resourceID))
                  {
                     Dialog.ShowError(string.Format(
                                         "Brick {0} is already loaded.",
                                         resourceID));
                     break;
                  }
                  return resourceID;
               }
            }
         }
         catch
         {
         }
         // Reached on cancel, on an already loaded brick, and after any exception in the dialog
         // code, which is swallowed; callers stop when IsEmpty reports true.
         return new ResourceID();
      }

      private
         static
            EntityDocument
               Document
      {
         get
         {
            // Read on every access, so each step uses whatever document the workspace holds at
            // that moment.
            return DisposableSingleton<Workspace>.Instance.CurrentDocument;
         }
      }
   }
}
