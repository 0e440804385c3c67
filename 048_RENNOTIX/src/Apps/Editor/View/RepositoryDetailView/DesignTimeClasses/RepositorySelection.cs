/*
 * A list of record groups, one entry per group.
 */
using System.Collections.Generic;

namespace RENNOTIX.Apps.Editor.View.RepositoryDetailView.DesignTimeClasses
{
    internal class RepositorySelection : List<MultipleRecordsViewModel>
    {
    }
}
