/*
 * Exposes one user option whose value is not stored in this class: the property reads and writes
 * the Enabled flag of the ActionManager singleton's "Developer" group directly.
 */
using System.ComponentModel;

using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.Editor
{
  public sealed class MainFormUserOptions
  {
    #region Interface

    [DisplayName("Show Developer Menu")]
    [Description("Enable this to show a menu containing functionality for debugging the G2 editor itself.")]
    [Category("Advanced")]
    public bool ShowDebugMenu
    {
      get { return Singleton<ActionManager>.Instance.GetGroup("Developer").Enabled; }
      set { Singleton<ActionManager>.Instance.GetGroup("Developer").Enabled = value; }
    }

    #endregion
  }
}
