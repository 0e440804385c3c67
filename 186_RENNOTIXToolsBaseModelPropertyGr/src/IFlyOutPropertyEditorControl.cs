/*
 * Disposable property editor shown as a fly-out, raising EditEnded afterwards.
 */
using System;

namespace RENNOTIX.ToolsBase.Model.PropertyGrid
{
    public interface IFlyOutPropertyEditorControl : IPropertyEditorControl, IDisposable
    {
        event EditEndedHandler EditEnded;
    }
}
