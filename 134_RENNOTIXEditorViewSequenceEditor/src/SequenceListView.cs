using System.Windows.Forms;

using RENNOTIX.Editor.Services;
using RENNOTIX.Editor.SoundServices;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.PluginServices;

namespace RENNOTIX.Editor.View.SequenceEditor
{
	partial class SequenceListView : UserControl
	{
	}
}
