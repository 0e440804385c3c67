/*
 * Runs a fixed array of commands in order as a single command. Each inner Execute returns an undo
 * command; these are reversed and wrapped in a new CombinedEntityFileCommand whose name and undo
 * name are swapped, so undoing and redoing alternate between the two names. It also reports the
 * union of entity files that any inner IEntityFileCommand will touch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Apps.Editor.Model.SourceControl;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Editor.EntityCommands
{    
    /// <summary>
    /// A combined command to be used if a group of commands is not associated with composite undo commands.
    /// </summary>
    internal sealed class CombinedEntityFileCommand : Command, IEntityFileCommand
    {
        /// <summary>
        /// The array is cloned, so later changes to the caller's array do not change what runs.
        /// </summary>
        private readonly Command[] commands;
        private readonly string undoCommandName;       

        public CombinedEntityFileCommand(string commandName, string undoCommandName, params Command[] commands) : base(commandName)
        {
            this.undoCommandName = undoCommandName;
            this.commands = (Command[])commands.Clone();            
        }
        
        public override Command Execute()
        {
            var undoCommands = new List<Command>();

            foreach (Command command in commands)
            {                
                undoCommands.Add(command.Execute());
            }
            // Undos have to run last-first: for commands A then B, the result runs B's undo before
            // A's.
            undoCommands.Reverse();
            // The two names are swapped so the undo's own undo carries this command's name again.
            return new CombinedEntityFileCommand(undoCommandName, CommandName, undoCommands.ToArray());
        }

       
        public IEnumerable<EntityFile> GetEntityFilesToBeTouched()
        {
            var fileSet = new HashSet<EntityFile>();
            // Inner commands that do not implement IEntityFileCommand contribute no files, and the
            // HashSet removes files reported more than once.
            foreach (IEntityFileCommand efc in commands.OfType<IEntityFileCommand>())            
            {
                fileSet.AddRange(efc.GetEntityFilesToBeTouched());                
            }
            return fileSet;
        }
    }
}
