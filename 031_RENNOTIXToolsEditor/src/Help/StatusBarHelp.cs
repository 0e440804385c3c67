/*
 * Adds a fixed-width help banner to a status strip by wrapping it in a ToolStripControlHost.
 * Clicking a topic in the banner opens it through the shared HelpTopicDispatcher against the
 * strip's top-level window. Dispose takes the host off the strip and then disposes it.
 */
using System.Drawing;
using System.Windows.Forms;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Controls;
using RENNOTIX.Tools.G2Utility.WikiHelp;

namespace RENNOTIX.Tools.Editor.Help
{
  sealed class StatusBarHelp : DisposableUtil.StrictDisposable
  {
    public StatusBarHelp(StatusStrip strip)
    {
      this.strip = strip;

      var helpBanner = new HelpBanner();
      // Equal minimum and maximum widths fix the width at 300, while a height of 0 leaves the
      // height unconstrained.
      helpBanner.MinimumSize = new Size(300, 0);
      helpBanner.MaximumSize = new Size(300, 0);
      helpBanner.TopicClicked += helpBanner_TopicClicked;

      helpBannerHost = new ToolStripControlHost(helpBanner);
      strip.Items.Add(helpBannerHost);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (null != strip)
        {
          // The host is removed before it is disposed, so the strip never keeps a disposed item.
          // Clearing strip makes a repeat call skip this step.
          strip.Items.Remove(helpBannerHost);
          strip = null;
        }
        DisposableUtil.DisposeAndNull(ref helpBannerHost);
      }
    }

    private StatusStrip strip;
    private ToolStripControlHost helpBannerHost;

    private void helpBanner_TopicClicked(HelpTopic helpTopic)
    {
      DisposableSingleton<HelpTopicDispatcher>.Instance.Open(strip.TopLevelControl, helpTopic);
    }
  }
}
