/*
 * Wraps edits to an entity document in DelegateCommand objects that pair an execute action with an
 * undo action. The edits cover bricks, brick references, the active brick, entity placement and
 * include files. Each public method builds its command through a factory and hands it to
 * CommandManager.ExecuteCommand. CreateRemoveIncludeEntityCommand is public, so DocumentActions
 * can execute several of them inside one composite scope. Several factories capture what undo
 * needs when the command is built, before execute runs: the old active brick, the original bricks
 * and the include's resource ID. Such a command must be created before the state it restores
 * changes.
 */
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.G2Utility;
using Command = RENNOTIX.Tools.CommandSystem.Command;


namespace RENNOTIX.Tools.Editor.Workspace
{
  public static class DocumentCommands
  {
    #region Public Static Methods


     public static void CreateEmptyBrick( EntityDocument document, ResourceID newBrickResourceID )
    {
      Command command = CreateCreateEmptyBrickCommand( document, newBrickResourceID );
      CommandManager.ExecuteCommand( command );
    }

    public static void LoadBricks( EntityDocument document, IEnumerable<ResourceID> brickResourceIDs )
    {
      Command command = CreateLoadBricksCommand( document, brickResourceIDs );
      CommandManager.ExecuteCommand( command );
    }

    public static void UnloadBricks( EntityDocument document, IEnumerable<BrickFile> brickFiles )
    {
      Command command = CreateUnloadBricksCommand( document, brickFiles );
      CommandManager.ExecuteCommand( command );
    }

    public static void AddBrickReferences( EntityDocument document, BrickFile from, IEnumerable<BrickFile> to )
    {
      Command command = CreateAddBrickReferencesCommand( document, from, to );
      CommandManager.ExecuteCommand( command );
    }

    public static void RemoveBrickReferences( EntityDocument document, BrickFile from, IEnumerable<BrickFile> to )
    {
      Command command = CreateRemoveBrickReferencesCommand( document, from, to );
      CommandManager.ExecuteCommand( command );
    }

    public static void ChangeActiveBrick( Scene scene, BrickFile newActiveBrick )
    {
      Command command = CreateChangeActiveBrickCommand( scene, newActiveBrick );
      CommandManager.ExecuteCommand( command );
    }

    public static void MoveEntitiesToBrick( EntityDocument document, IEnumerable<Model.Entity> entities, BrickFile brick )
    {
      var command = CreateMoveEntitiesToBrickCommand( document, entities, brick );
      CommandManager.ExecuteCommand( command );
    }

    public static void CreateInclude( EntityDocument document, Model.Entity newIncludeRoot, ResourceID newIncludeResourceID )
    {
      Command command = CreateCreateIncludeEntityCommand( document, newIncludeRoot, newIncludeResourceID );
      CommandManager.ExecuteCommand( command );
    }

    public static void RemoveInclude( EntityDocument document, Model.Entity includeRoot )
    {
      Command command = CreateRemoveIncludeEntityCommand( document, includeRoot );
      CommandManager.ExecuteCommand( command );
    }

    public static void SetIncludeFileSticky( EntityDocument document, IncludeFile includeFile, bool sticky )
    {
      Command command = CreateSetIncludeFileStickyCommand( document, includeFile, sticky );
      CommandManager.ExecuteCommand( command );
    }

    public static DelegateCommand CreateRemoveIncludeEntityCommand( EntityDocument document, Model.Entity includeRoot )
    {
      // Read before the command runs, so undo can recreate the include under the resource ID it
      // had before removal.
      ResourceID includeResourceID = includeRoot.StoredInResource;

      return new DelegateCommand( "Merge include file",
                                  () => document.RemoveInclude( includeRoot ),
                                  () => document.CreateInclude( includeRoot, includeResourceID ) );
    }
 #endregion


    #region Implementation

    private static DelegateCommand CreateCreateEmptyBrickCommand( EntityDocument document, ResourceID newBrickResourceID )
    {
      // Undo unloads the brick using the same resource ID it was created with.
      return
        new DelegateCommand( "Create empty brick file",
                             () => document.CreateEmptyBrick( newBrickResourceID ),
                             () => document.UnloadBricks( new[] { newBrickResourceID } ) );
    }

    private static DelegateCommand CreateLoadBricksCommand( EntityDocument document, IEnumerable<ResourceID> brickResourceIDs )
    {
      // Undo is empty, so undoing this step leaves the bricks loaded. The IDs are copied to an
      // array inside execute, so the sequence is enumerated each time execute runs rather than
      // when the command is built.
      return
        new DelegateCommand( "Load brick files",
                             () => document.LoadBricks( brickResourceIDs.ToArray() ),
                             () => { } );
    }

    private static DelegateCommand CreateUnloadBricksCommand( EntityDocument document, IEnumerable<BrickFile> brickFiles )
    {
      // Undo is empty here too, and brickFiles is passed through without being copied into an
      // array.
      return
        new DelegateCommand( "Unload brick files",
                             () => document.UnloadBricks( brickFiles ),
                             () => { } );
    }

    private static DelegateCommand CreateAddBrickReferencesCommand( EntityDocument document, BrickFile from, IEnumerable<BrickFile> to )
    {
      // Only bricks not yet referenced are kept, so undo removes just what this command added. For
      // example, if from references {A} and to is {A, B}, execute adds B and undo removes only B,
      // leaving A in place.
      var toResourceIds = to.Where( brick => !from.BrickReferences.Contains( brick ) ).ToArray();
      return new DelegateCommand( "Add brick references",
                                  () => document.AddBrickReferences( from, toResourceIds ),
                                  () => document.RemoveBrickReferences( from, toResourceIds ) );
    }

    private static DelegateCommand CreateRemoveBrickReferencesCommand( EntityDocument document, BrickFile from, IEnumerable<BrickFile> to )
    {
      // Mirrors the add case: only bricks referenced at build time are kept, so undo re-adds
      // exactly the ones execute removed.
      var toResourceIds = to.Where( brick => from.BrickReferences.Contains( brick ) ).ToArray();
      return new DelegateCommand( "Remove brick references",
                                  () => document.RemoveBrickReferences( from, toResourceIds ),
                                  () => document.AddBrickReferences( from, toResourceIds ) );
    }

    private static DelegateCommand CreateChangeActiveBrickCommand( Scene scene, BrickFile newActiveBrick )
    {
      // Captured at build time and restored by undo, so the command has to be created before
      // anything else changes the active brick.
      var oldActiveBrick = scene.ActiveBrick;

      return new DelegateCommand( "Change active brick",
                                  () => scene.ActiveBrick = newActiveBrick,
                                  () => scene.ActiveBrick = oldActiveBrick );
    }

    private static DelegateCommand CreateMoveEntitiesToBrickCommand( EntityDocument document, IEnumerable<Model.Entity> entities, BrickFile brick )
    {
      var entitiesArray = entities.ToArray();
      // Groups the entities by the brick that holds them when the command is built. For example,
      // e1 and e2 in X plus e3 in Y give the groups X {e1, e2} and Y {e3}.
      var originalBricks = entitiesArray.ToLookup( e => e.ContainingBrickFile, e => e );

      return new DelegateCommand( "Move entity to brick",
                                  () => Model.Entity.MoveToBrick( entitiesArray, brick ),
                                  () =>
                                  {
                                    foreach ( var originalBrick in originalBricks )
                                    {
                                      // Each group goes back to its own brick, which is the lookup
                                      // key; in the example, e1 and e2 return to X and e3 to Y.
                                      Model.Entity.MoveToBrick( originalBrick, originalBrick.Key );
                                    }
                                  } );
    }

    private static Command CreateSetIncludeFileStickyCommand( EntityDocument document, IncludeFile includeFile, bool sticky )
    {
      // Gives "Make include file sticky" or "Make include file non-sticky".
      var label = string.Format( "Make include file {0}", sticky ? "sticky" : "non-sticky" );
      return new DelegateCommand( label,
                                  () =>
                                  {
                                    // RootEntity is read when execute runs, not when the command
                                    // is built.
                                    Model.Entity root = includeFile.RootEntity;
                                    root.IsStickyIncludeRoot = sticky;
                                  },
                                  () =>
                                  {
                                    Model.Entity root = includeFile.RootEntity;
                                    // Undo sets the opposite of sticky rather than a value
                                    // captured before execute.
                                    root.IsStickyIncludeRoot = !sticky;
                                  } );
    }

    private static DelegateCommand CreateCreateIncludeEntityCommand( EntityDocument document, Model.Entity newIncludeRoot, ResourceID newIncludeResourceID )
    {
      // The inverse of CreateRemoveIncludeEntityCommand: execute creates the include under the
      // given resource ID, and undo removes it again by its root entity.
      return new DelegateCommand( "Make new include file",
                                  () => document.CreateInclude( newIncludeRoot, newIncludeResourceID ),
                                  () => document.RemoveInclude( newIncludeRoot ) );
    }

    #endregion
  }
}
