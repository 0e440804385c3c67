// Stands in for the DockPanelSuite-shaped docking library (namespace RENNOTIX.Apps.Sweet.WinFormsUI.Docking):
// a DockPanel shows each DockContent as a tab page; floating/docked areas are not laid out.
using System;
using System.Windows.Forms;

namespace RENNOTIX.Apps.Sweet.WinFormsUI.Docking
{
	[Flags]
	public enum DockAreas
	{
		Float = 1,
		DockLeft = 2,
		DockRight = 4,
		DockTop = 8,
		DockBottom = 16,
		Document = 32
	}

	public class DockPanel : Panel
	{
		readonly TabControl m_Tabs = new TabControl();

		public DockPanel()
		{
			m_Tabs.Dock = DockStyle.Fill;
			Controls.Add(m_Tabs);
		}

		internal TabControl Tabs { get { return m_Tabs; } }
	}

	public class DockContent : Form
	{
		TabPage m_Page;
		string m_TabText;

		public DockAreas DockAreas { get; set; }

		public bool HideOnClose { get; set; }

		public string TabText
		{
			get { return m_TabText ?? Text; }
			set
			{
				m_TabText = value;
				if (m_Page != null)
				{
					m_Page.Text = value;
				}
			}
		}

		public DockPanel DockPanel { get; private set; }

		public void Show(DockPanel dockPanel)
		{
			if (m_Page == null || DockPanel != dockPanel)
			{
				DockPanel = dockPanel;
				TopLevel = false;
				FormBorderStyle = FormBorderStyle.None;
				Dock = DockStyle.Fill;
				m_Page = new TabPage(TabText);
				m_Page.Controls.Add(this);
			}
			if (!dockPanel.Tabs.TabPages.Contains(m_Page))
			{
				dockPanel.Tabs.TabPages.Add(m_Page);
			}
			dockPanel.Tabs.SelectedTab = m_Page;
			Show();
			// A content shown in the panel becomes its active content, as in the docking library;
			// Mono raises Activated only for top-level forms.
			OnActivated(EventArgs.Empty);
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			base.OnFormClosing(e);
			if (!e.Cancel && HideOnClose && e.CloseReason == CloseReason.UserClosing)
			{
				e.Cancel = true;
				Hide();
				RemovePage();
			}
		}

		/// <summary>
		/// Mono's Form validates every child, hidden ones too, when it closes; like .NET, a
		/// content validates only its active control.
		/// </summary>
		public override bool ValidateChildren()
		{
			return Validate();
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			base.OnFormClosed(e);
			RemovePage();
		}

		void RemovePage()
		{
			if (m_Page != null && DockPanel != null && DockPanel.Tabs.TabPages.Contains(m_Page))
			{
				// Mono's tab control keeps its selected index when its last page goes, and then
				// paints (or enters) a tab that is gone; so no tab stays selected.
				if (DockPanel.Tabs.TabCount == 1)
				{
					DockPanel.Tabs.SelectedIndex = -1;
				}
				DockPanel.Tabs.TabPages.Remove(m_Page);
			}
		}
	}
}
