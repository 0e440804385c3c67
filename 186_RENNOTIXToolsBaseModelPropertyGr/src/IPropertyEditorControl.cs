/*
 * Disposable editor bound to a property wrapper, exposing its WinForms control and EndEdit.
 */
using System;
using System.Windows.Forms;

namespace RENNOTIX.ToolsBase.Model.PropertyGrid
{
    public interface IPropertyEditorControl : IDisposable
    {
        IPropertyWrapper Target { get; set; }

        Control Control { get; }

        void EndEdit();
    }
}
