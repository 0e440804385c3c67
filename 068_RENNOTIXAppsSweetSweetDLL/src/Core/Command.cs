/*
 * Base for undoable edits: Execute applies the change, Undo reverts it, and Merge may fold a
 * following command into this one.
 */
namespace RENNOTIX.Apps.Sweet.SweetDLL.Core
{
    public abstract class Command
    {
        public abstract void Execute();
        public abstract bool Merge(Command otherCommand);
        public abstract string Name { get; }
        public abstract void Undo();
    }
}
