/*
 * Before a command runs, finds the entity files it will touch that are read-only and asks the
 * source control service to check them out. The command may proceed only if no such files exist or
 * the checkout succeeds, and a file without a resource id blocks it with a warning.
 */
namespace RENNOTIX.Apps.Editor.Model.SourceControl
{
    using System.Collections.Generic;
    using System.Linq;
    using RENNOTIX.Tools.CommandSystem;
    using RENNOTIX.Tools.Editor.Model.Files;
    using RENNOTIX.Tools.G2Utility;
    using RENNOTIX.Tools.Resource;
    using RENNOTIX.Tools.Services;
    using RENNOTIX.Tools.Trace;

    internal sealed class EntityFileCommandPreparer : ICommandPreparer
    {
        readonly SourceControlService sourceControlService;

        public EntityFileCommandPreparer(SourceControlService sourceControlService)
        {
            this.sourceControlService = sourceControlService;
        }

        public bool TryPrepareCommand(Command command)
        {
            // Commands that do not touch entity files need no preparation, so they pass unchanged.
            if (!(command is IEntityFileCommand operation))
            {
                return true;
            }

            IEnumerable<EntityFile> filesAfterCommand = operation.GetEntityFilesToBeTouched();
            // Only read-only files need checking out; the list is built once because it is walked
            // several times below.
            List<EntityFile> filesThatNeedToBeCheckedOut = filesAfterCommand.Where(entityFile => entityFile.IsReadOnly).ToList();
            if (filesThatNeedToBeCheckedOut.IsEmpty())
            {
                return true;
            }

            // One empty id blocks the whole command rather than checking out the remaining files.
            if (filesThatNeedToBeCheckedOut.Any(file => ResourceID.IsNullOrEmpty(file.ResourceID)))
            {
                TraceSink.TraceWarning("Entity files with empty resource ids were attempted to be checked out. Entity file types: {0}", string.Join(", ", filesThatNeedToBeCheckedOut.Select(file => file.GetType().Name)));
                return false;
            }

            // The set drops duplicate ids, so files sharing a resource id are requested once.
            HashSet<ResourceID> resourceIds = filesThatNeedToBeCheckedOut.Select(entityFile => entityFile.ResourceID).ToHashSet();
            CheckoutState filesWereCheckedOut = this.sourceControlService.TryEnsureEntityFilesCheckedOut(resourceIds, "The following files need to be checked out to complete the command.");
            
            // Every file's state is refreshed regardless of the checkout result.
            foreach (EntityFile entityFile in filesThatNeedToBeCheckedOut)
            {
                entityFile.UpdateResourceState();
            }
            
            // Any state other than CheckedOut stops the command.
            return filesWereCheckedOut == CheckoutState.CheckedOut;
        }
    }
}
