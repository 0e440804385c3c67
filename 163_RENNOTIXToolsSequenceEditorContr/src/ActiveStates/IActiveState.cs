/*
 * Disposable interaction state that takes mouse moves until mouse-up and exposes a command name.
 */
using System;
using System.Windows.Forms;

namespace RENNOTIX.Tools.SequenceEditorControl.ActiveStates
{
    internal interface IActiveState : IDisposable
    {
        string CommandName { get; }
        
        void OnMouseMove(MouseEventArgs e);
        void OnMouseUp();
    }
}
