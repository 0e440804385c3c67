/*
 * Keeps its own copy of the given paths and reports them through Paths;
 * InfoFileSelector.IsInvalidSnapshotSelection recognises it by its type.
 */
namespace RENNOTIX.Apps.Editor.View.ResourceProfiler;

using System.Collections.Generic;
using RENNOTIX.Base.Model.Budgets;

internal sealed class InvalidSnapshotSelection : ISnapshotSelection
{
    private readonly List<string> paths;
    public InvalidSnapshotSelection(IEnumerable<string> paths)
    {
        this.paths = new List<string>(paths);
    }

    public IEnumerable<string> Paths
    {
        get { return paths; }
    }
}
