/*
 * Column provider that also raises ColumnsChanged; with no access modifier it is internal to this
 * assembly.
 */
using System;

namespace RENNOTIX.ToolsBase.Controls
{
    interface IMutableColumnsProvider : IColumnsProvider
    {
        event Action ColumnsChanged;
    }
}
