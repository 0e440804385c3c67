/*
 * A window that also exposes a settable active engine controller.
 */
using System.Windows.Forms;

namespace RENNOTIX.ToolsBase.Model.Engine
{
    public interface IEngineHost : IWin32Window
    {
        ActiveEngineController Engine { get; set; }
    }
}
