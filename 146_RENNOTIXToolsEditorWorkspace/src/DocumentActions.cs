/*
 * Decides whether entity delete, move and paste operations may go ahead by passing one
 * ConstraintResult through a chain of constraint checks and returning it to the caller. The move
 * check builds on the delete check, and the paste check builds on the move check. A paste that
 * moves entities therefore runs every check the delete path runs. When a delete would take include
 * roots with it, the user is asked to confirm. On Yes, those includes are removed at once through
 * undoable commands grouped into one composite step.
 */
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.UserDialog;

namespace RENNOTIX.Tools.Editor.Workspace
{
  public static class DocumentActions
  {
    #region Public Methods

    public static void RemoveIncludes( EntityDocument document, IEnumerable<Model.Entity> includeRoots )
    {
      // Every remove command executed inside this scope is gathered under the single label "Remove
      // include files", so removing several include roots is undone as one step.
      using ( var command_scope = new CompositeCommandScope( "Remove include files" ) )
      {
        foreach ( var includeRoot in includeRoots )
        {
          var includeCommand = DocumentCommands.CreateRemoveIncludeEntityCommand( document, includeRoot );
          CommandManager.ExecuteCommand( includeCommand );
        }

        // Called only after all commands have run; when includeRoots is empty, no command was
        // executed inside the scope.
        command_scope.CommitIfNonEmpty();
      }
    }

    #endregion


    #region Public Static Methods

    public static ConstraintResult TryEnsureCanDeleteEntities( IEnumerable<Model.Entity> entities_, ConstraintResult previousResult = null )
    {
      var constraintResult = ConstraintResult.Initialize( previousResult );
      // A result already disallowed by an earlier check is returned as it is, so none of the later
      // checks, and no confirmation dialog, run.
      if ( !constraintResult.IsAllowed ) return constraintResult;

      // Materialized once because the same entities are handed to more than one constraint check.
      var entities = entities_.ToArray();

      // The document comes from the workspace singleton rather than from the caller.
      var document = Workspace.Instance.CurrentDocument;
      EntityFile mainFile = document.MainFile;

      constraintResult = IncludeFileConstraints.CheckDeleteIncludeFilesConstraint( mainFile, entities, constraintResult );
      if ( !constraintResult.IsAllowed ) return constraintResult;

      ISet<IncludeFile> includeFilesToRemove = constraintResult.GetFilesToRemove<IncludeFile>();

      // Checkouts for deleting the entities are collected only when no include file is to be
      // removed; otherwise the merge path below decides, after asking the user.
      if ( EnumerableUtil.IsEmpty( includeFilesToRemove ) )
      {
        constraintResult = EntityConstraints.CollectDeleteEntitiesCheckouts( entities, constraintResult );
      }

      // With an empty set this reduces to a write-access check on the document.
      return TryEnsureMergeIncludeFilesQueryDelete( document, includeFilesToRemove, constraintResult );
    }

    public static ConstraintResult TryEnsureCanMoveEntities( Model.Entity newParent, IEnumerable<Model.Entity> entitiesToMove_, ConstraintResult previousResult = null )
    {
      var constraintResult = ConstraintResult.Initialize( previousResult );

      var entitiesToMove = entitiesToMove_.ToList();

      // These two checks do not stop early on a disallowed result, but TryEnsureCanDeleteEntities
      // below returns at once if either of them disallowed.
      constraintResult = EntityConstraints.CheckMoveEntitiesConstraint( newParent, entitiesToMove, constraintResult );
      constraintResult = EntityConstraints.CollectMoveEntitiesStorageManagerCheckouts( newParent, entitiesToMove, constraintResult );
      // A move takes the entities out of their old place, so the delete checks, including the
      // include-root confirmation, apply as well.
      constraintResult = TryEnsureCanDeleteEntities( entitiesToMove, constraintResult );

      return constraintResult;
    }

    public static ConstraintResult TryEnsureCanPasteEntities( IEnumerable<Model.Entity> newParents_, IEnumerable<Model.Entity> entitiesToMove_,
                                                              RENNOTIX.Editor.EntityCommands.CopyMethod method, ConstraintResult previousResult = null )
    {
      var constraintResult = ConstraintResult.Initialize( previousResult );

      var newParents = newParents_.ToList();
      var entitiesToMove = entitiesToMove_.ToList();

      var document = Workspace.Instance.CurrentDocument;

      // Copy leaves the originals in place, so only creation under every target parent and
      // document write access are checked.
      if ( method == RENNOTIX.Editor.EntityCommands.CopyMethod.Copy )
      {
        constraintResult = EntityConstraints.CheckCreateEntityConstraint( newParents, constraintResult );
        constraintResult = document.TryEnsureModifiable( constraintResult );
      }
      else
      {
        // For a move, the first parent is the real target and gets the full move check; First
        // throws on an empty parent list.
        var first = newParents.First();
        var others = newParents.Skip( 1 );
        if ( !EnumerableUtil.IsEmpty( others ) )
        {
          // The remaining parents only need to allow creation under them.
          constraintResult = EntityConstraints.CheckCreateEntityConstraint( others, constraintResult );
        }

        constraintResult = TryEnsureCanMoveEntities( first, entitiesToMove, constraintResult );
      }

      return constraintResult;
    }

    #endregion


    #region Implementation

    public static ConstraintResult TryEnsureMergeIncludeFilesQueryDelete( EntityDocument document, ISet<IncludeFile> includeFilesToRemove, ConstraintResult result )
    {
      if ( EnumerableUtil.IsEmpty( includeFilesToRemove ) )
      {
        return document.TryEnsureModifiable( result );
      }

      // One resource ID per line, joined with CRLF to match the line breaks in the dialog text.
      var lines = string.Join( "\r\n", includeFilesToRemove.Select( i => i.ResourceID.ToString() ) );
      var question = new DialogQuestion( "Confirm deleting include roots",
                                         "Selection contains the following include roots:\r\n" + lines + "\r\nDo you want to delete them?",
                                         DialogQuestion.YesNo,
                                         DialogQuestion.Yes );
      // Dialog.Ask returns an index into the question's buttons; comparing the button at that
      // index with Yes gives the user's answer.
      if ( question.Buttons[Dialog.Ask( question )] == DialogQuestion.Yes )
      {
        var includeRoots = includeFilesToRemove.Select( i => i.RootEntity );
        // Confirming merges the include roots right away, as undoable commands executed during
        // this check and before the delete itself runs.
        return TryEnsureMergeIncludeFiles( document, includeRoots, result );
      }
      else
      {
        // A No answer is a hard veto, so the delete does not proceed.
        result.Disallow( ConstraintCategory.HARD, "User canceled deletion of include roots." );
        return result;
      }
    }

    public static ConstraintResult TryEnsureMergeIncludeFiles( EntityDocument document, IEnumerable<Model.Entity> includeRoots, ConstraintResult previousResult = null )
    {
      G2Debug.Require( document != null );

      var constraintResult = ConstraintResult.Initialize( previousResult );
      constraintResult = document.TryEnsureModifiable( constraintResult );

      // The includes are removed only if the result is still allowed after the write-access check.
      if ( constraintResult.IsAllowed )
      {
        RemoveIncludes( document, includeRoots );
      }

      return constraintResult;
    }

    #endregion
  }
}
