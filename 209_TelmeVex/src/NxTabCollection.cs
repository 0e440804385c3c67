/*
 * Holds the tabs of one tab bar: attaching a tab links it to the bar and names it if its text is
 * blank, detaching unlinks it, and every change asks the bar to resize.
 */
namespace TelmeVex {
	public class NxTabCollection : NxCollection<NxTab> {
		NxTabBarBase mTabBar = null;
		internal NxTabCollection(NxTabBarBase tabbar) {
			mTabBar = tabbar;
		}

		public NxTabBarBase TabBar {
			get { return mTabBar; }
		}

		protected override void OnChanged() {
			mTabBar.OnTabsChanged(true);
		}

		bool CheckText(string s) {
			foreach (NxTab page in this) {
				if (page.Text == s) return false;
			}
			return true;
		}
		
		protected override void OnAttachItem(NxTab pItem) {
			if(pItem.Text=="") {			
			// Counts upward from 1 until no tab here has the name; with "New Tab 1" and "New Tab
			// 2" present, it picks "New Tab 3".
			string s = "New Tab 1";
						int i = 1;
						while (!CheckText(s)) {
							s = string.Format("New Tab {0}", ++i);
						}
						pItem.Text=s;
			}
			pItem.mTabBar = mTabBar;
			base.OnAttachItem(pItem);
		}

		protected override void OnDetachItem(NxTab pItem) {
			pItem.mTabBar = null;
			base.OnDetachItem(pItem);
		}

		protected override bool OnCheckItem(NxTab pItem) {

			// Refuses null and any tab whose bar link is still set, on top of the base check.
			return pItem != null && pItem.mTabBar == null && base.OnCheckItem(pItem);
		}
	}



}
