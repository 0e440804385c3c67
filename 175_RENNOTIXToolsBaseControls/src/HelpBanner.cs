/*
 * Shows the help topics for the focused controls as a row of colored links that scrolls sideways
 * as the mouse moves over it. A one-second timer reads the focus chain, resolves the topics on a
 * worker thread, and rebuilds the links on the UI thread only when the list has changed. Link
 * labels are recycled through a free pool. Clicking a link raises TopicClicked, and existence
 * updates from the shared dispatcher recolor the links in place.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.WikiHelp;

namespace RENNOTIX.ToolsBase.Controls
{
	public sealed class HelpBanner : Panel
	{
		#region Fields

		/// <summary>
		/// Shared singleton; subscribed in the constructor and unsubscribed in Dispose so it stops
		/// calling into this banner.
		/// </summary>
		private HelpTopicDispatcher helpTopicDispatcher;
		/// <summary>
		/// Kept in the same order as the labels in linkPanel.Controls, because the existence
		/// handler pairs them by index.
		/// </summary>
		private List<HelpTopic> currentHelpTopics = new List<HelpTopic>();
		private Timer updateTimer;
		/// <summary>
		/// Holds the labels side by side and may be wider than the banner; scrolling shifts it to a
		/// negative Left.
		/// </summary>
		private Panel linkPanel;
		/// <summary>
		/// Set when the pointer enters the banner, the link panel or any label, and cleared on
		/// leave; mouse moves only scroll while it is set.
		/// </summary>
		private bool hoverScrolling;
		/// <summary>
		/// Labels taken back by DisposeLinks wait here until GetLabel hands them out again.
		/// </summary>
		private readonly IList<LinkLabelPoolItem> freeLabels = new List<LinkLabelPoolItem>();

		#endregion

		#region Events

		public event TopicClickedHandler TopicClicked;

		#endregion

		#region Construction & Destruction
		public HelpBanner()
		{
			// Setups a panel that will track the mouse position in order to implement hovering.
			this.linkPanel = new Panel();
			this.linkPanel.MouseMove += this.linkPanel_MouseMove;
			this.linkPanel.MouseEnter += this.linkPanel_MouseEnter;
			this.linkPanel.MouseLeave += this.linkPanel_MouseLeave;
			this.Controls.Add(this.linkPanel);

			// An empty list leaves the link panel at 0x0 size, placed at the origin.
			this.AddLinksFromTopics(new HelpTopic[] { });

			this.updateTimer = new Timer();
			// Milliseconds; the topics are refreshed at most once a second.
			this.updateTimer.Interval = 1000;
			this.updateTimer.Tick += this.updateTimer_Tick;
			this.updateTimer.Enabled = true;

			this.helpTopicDispatcher = DisposableSingleton<HelpTopicDispatcher>.Instance;
			this.helpTopicDispatcher.HelpTopicExistenceUpdated += this.helpTopicDispatcher_HelpTopicExistenceUpdated;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				DisposableUtil.DisposeAndNull(ref this.updateTimer);

				if (this.helpTopicDispatcher != null)
				{
					this.helpTopicDispatcher.HelpTopicExistenceUpdated -= this.helpTopicDispatcher_HelpTopicExistenceUpdated;
					this.helpTopicDispatcher = null;
				}
			}

			base.Dispose(disposing);
		}

		#endregion

		#region OnMouseEnter

		protected override void OnMouseEnter(EventArgs e)
		{
			this.BeginScrolling();
			base.OnMouseEnter(e);
		}

		#endregion

		#region OnMouseLeave

		protected override void OnMouseLeave(EventArgs e)
		{
			this.EndScrolling();
			base.OnMouseLeave(e);
		}

		#endregion

		#region OnMouseMove

		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (this.hoverScrolling)
			{
				this.ScrollToMouse(e.X);
			}

			base.OnMouseMove(e);
		}

		#endregion

		#region updateTimer_Tick

		private void updateTimer_Tick(object sender, EventArgs e)
		{
			if (this.IsDisposed)
			{
				return;
			}

			// A tick can come after disposal, so the guard above skips the refresh in that case.
			this.UpdateHelpTopics();
		}

		#endregion

		#region link_MouseMove

		private void link_MouseMove(object sender, MouseEventArgs e)
		{
			if (this.hoverScrolling)
			{
				// Converts the label-relative X to banner coordinates: the label's Left is inside
				// the panel, and the panel's Left is negative when scrolled.
				this.ScrollToMouse(e.X + ((Control)sender).Left + this.linkPanel.Left);
			}
		}

		#endregion

		#region link_MouseEnter

		private void link_MouseEnter(object sender, EventArgs e)
		{
			this.BeginScrolling();
		}

		#endregion

		#region link_MouseLeave

		private void link_MouseLeave(object sender, EventArgs e)
		{
			this.EndScrolling();
		}

		#endregion

		#region linkPanel_MouseMove

		private void linkPanel_MouseMove(object sender, MouseEventArgs e)
		{
			if (this.hoverScrolling)
			{
				this.ScrollToMouse(e.X + this.linkPanel.Left);
			}
		}

		#endregion

		#region linkPanel_MouseEnter

		private void linkPanel_MouseEnter(object sender, EventArgs e)
		{
			this.BeginScrolling();
		}

		#endregion

		#region linkPanel_MouseLeave

		private void linkPanel_MouseLeave(object sender, EventArgs e)
		{
			this.EndScrolling();
		}

		#endregion

		#region RaiseTopicClicked

		private void RaiseTopicClicked(HelpTopic helpTopic)
		{
			if (this.TopicClicked != null)
			{
				this.TopicClicked(helpTopic);
			}
		}

		#endregion

		#region UpdateHelpTopics

		private void UpdateHelpTopics()
		{
			// Return if we have nothing to show.
			List<Control> focusedControls = KeyboardFocusTracker.GetFocusChain().ToList();
			// With nothing focused, the current links are left as they are.
			if (focusedControls.Count == 0)
			{
				return;
			}

			// Performs some heavy calculation on another thread to minimize the number of
			// calls done in the main thread.
			Task.Run(() => HelpContextTracker.GetActiveHelpTopics(focusedControls).ToList())
				.ContinueWith(previousTask =>
				{
					// This runs on the UI thread's synchronization context, captured when
					// UpdateHelpTopics ran from the timer tick, so touching controls here is
					// allowed.
					List<HelpTopic> helpTopics = previousTask.Result;

					// If the control is not disposed (not sure if possible it is), there is at lease
					// one topic, and the topics are different from our current we will update the links.
					if (!this.IsDisposed && helpTopics.Count > 0 && !ListUtil.IListEquals(this.currentHelpTopics, helpTopics))
					{
						// An empty result never gets here, so the last non-empty set of links
						// stays visible.
						this.DisposeLinks();
						this.AddLinksFromTopics(helpTopics);

						this.currentHelpTopics = helpTopics;
					}

				}, TaskScheduler.FromCurrentSynchronizationContext());
		}

		#endregion

		#region helpTopicDispatcher_HelpTopicExistenceUpdated

		void helpTopicDispatcher_HelpTopicExistenceUpdated(IEnumerable<KeyValuePair<string, bool>> updatedWords)
		{
			var exist = new Dictionary<string, bool>();
			foreach (var item in updatedWords)
			{
				exist[item.Key] = item.Value;
			}

			// Labels whose topic is absent from the update keep their color.
			for (int i = 0; i < this.currentHelpTopics.Count; i++)
			{
				var linkLabel = (LinkLabel)this.linkPanel.Controls[i];
				HelpTopic helpTopic = this.currentHelpTopics[i];

				bool isHelpTopicExisting;
				if (exist.TryGetValue(helpTopic.WikiWord, out isHelpTopicExisting))
				{
					linkLabel.LinkColor = GetForeColor(isHelpTopicExisting);
				}
			}
		}

		#endregion

		#region AddLinksFromTopics

		private void AddLinksFromTopics(IEnumerable<HelpTopic> helpTopics)
		{
			// Creates label link objects from the given help topics. The links are added to the linkPanel which is
			// then moved such the links can be seen.
			int position = 0;
			int linkPanelHeight = 0;
			// Labels are laid out left to right. For widths 40 and 60, Left is 0 and 40, and the
			// panel becomes 100 wide and as tall as the tallest label.
			foreach (HelpTopic topic in helpTopics)
			{
				var redirect = new WikiRedirect(this, topic);

				LinkLabel linkLabel = this.GetLabel(topic, redirect);
				linkLabel.Left = position;
				this.linkPanel.Controls.Add(linkLabel);

				position += linkLabel.Width;
				linkPanelHeight = Math.Max(linkPanelHeight, linkLabel.Height);
			}

			this.linkPanel.Height = linkPanelHeight;
			this.linkPanel.Width = position;
			// Resets the view to the left edge of the new links.
			this.ScrollToMouse(0);
		}

		#endregion

		#region GetForeColor

		/// <summary>
		/// A null value (existence unknown) gives blue, true gives green and false gives red.
		/// </summary>
		private static Color GetForeColor(bool? exists)
		{
			if (exists.HasValue)
			{
				return exists.Value
					? Color.Green
					: Color.Red;
			}

			return Color.Blue;
		}

		#endregion

		#region WikiRedirect

		private sealed class WikiRedirect
		{
			private readonly HelpBanner helpBanner;
			private readonly HelpTopic helpTopic;

			public WikiRedirect(HelpBanner helpBanner, HelpTopic helpTopic)
			{
				this.helpTopic = helpTopic;
				this.helpBanner = helpBanner;
			}

			public void Open()
			{
				this.helpBanner.RaiseTopicClicked(this.helpTopic);
			}
		}

		#endregion

		#region DisposeLinks

		private void DisposeLinks()
		{
			// The controls are copied first because Clear empties the collection being enumerated;
			// the cast below assumes every child came from GetLabel.
			var links = new List<Control>(this.linkPanel.Controls.Cast<Control>());
			this.linkPanel.Controls.Clear();

			foreach (Control linkControl in links)
			{
				this.FreeLabel((LinkLabelPoolItem)linkControl);
			}
		}

		#endregion

		#region BeginScrolling

		private void BeginScrolling()
		{
			this.hoverScrolling = true;
		}

		#endregion

		#region EndScrolling

		private void EndScrolling()
		{
			this.hoverScrolling = false;
		}

		#endregion

		#region ScrollToMouse

		private void ScrollToMouse(int x)
		{
			// Maps X in the range 0..renderWidth linearly onto the overflow. With Width 101 and a
			// link panel 301 wide, the slack is 200: X=50 gives -100, and X=100 gives -200, which
			// lines the panel's right end up with the banner's. With no slack, the panel stays at
			// 0.
			int renderWidth = this.Width - 1;
			int linkPanelSlackWidth = this.linkPanel.Width - this.Width;

			int scrolledX = 0;

			if (linkPanelSlackWidth > 0 && renderWidth > 0)
			{
				scrolledX = -(linkPanelSlackWidth * x / renderWidth);
			}

			this.linkPanel.Location = new Point(scrolledX, 0);
		}

		#endregion

		#region LinkLabelPoolItem

		private class LinkLabelPoolItem : LinkLabel
		{
			/// <summary>
			/// Keeps the exact click delegate so FreeLabel can detach it; a new lambda instance
			/// would not match.
			/// </summary>
			public EventHandler ClickDelegate
			{
				get;
				set;
			}
		}

		#endregion

		#region GetLabel

		private LinkLabel GetLabel(HelpTopic topic, WikiRedirect redirect)
		{
			LinkLabelPoolItem newLabel = null;
			if (this.freeLabels.Count == 0)
			{
				newLabel = new LinkLabelPoolItem();
			}
			else
			{
				newLabel = this.freeLabels[0];
				this.freeLabels.RemoveAt(0);
			}

			newLabel.AutoSize = true;
			newLabel.Text = topic.Caption;
			newLabel.ClickDelegate = (sender, e) => redirect.Open();
			newLabel.Click += newLabel.ClickDelegate;
			// Colored from the dispatcher's current knowledge; later changes arrive through the
			// existence handler.
			newLabel.LinkColor = GetForeColor(this.helpTopicDispatcher.Exist(topic));
			newLabel.MouseMove += this.link_MouseMove;
			newLabel.MouseEnter += this.link_MouseEnter;
			newLabel.MouseLeave += this.link_MouseLeave;

			return newLabel;
		}

		#endregion

		#region FreeLabel

		private void FreeLabel(LinkLabelPoolItem link)
		{
			// Detaches every handler added in GetLabel, so a reused label does not fire twice or
			// open the previous topic.
			link.Click -= link.ClickDelegate;
			link.MouseMove -= this.link_MouseMove;
			link.MouseEnter -= this.link_MouseEnter;
			link.MouseLeave -= this.link_MouseLeave;
			this.freeLabels.Add(link);
		}

		#endregion

	}
}
