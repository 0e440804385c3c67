/*
 * File system watcher whose events are delivered on the editor's main form thread.
 */
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Tools.Services;

namespace RENNOTIX.Tools.SceneSearchEngine
{
    public class GuiFileSystemWatcher : FileSystemWatcher
    {
        public GuiFileSystemWatcher(string path)
            : base(path)
        {
            // Events are marshalled through the panel service's main form, which must already
            // exist when this constructor runs.
            base.SynchronizingObject = (ISynchronizeInvoke)ServiceManager.Instance.GetServiceInstance<IPanelService>().MainForm;
        }
    }


}
