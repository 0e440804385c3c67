/*
 * Describes one tab: its text, tooltip, image and optional custom colors, plus width and draw
 * position fields for the owning tab bar. Changes go to that bar through OnTabsChanged, which is
 * asked to resize for text or image changes but not for custom colors; tooltip edits are not
 * reported. NxTabCollection sets and clears the bar link, and while it is null no change is
 * reported, Index returns -1 and no image list is offered.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
namespace TelmeVex {
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class NxTab : INxImageListSource {
		string mText;
		string mTooltip = "";
		NxImageProp mImage;
		internal NxTabBarBase mTabBar = null;
		Color mCustomBackColor = Color.Empty;
		Color mCustomForeColor = Color.Empty;
		internal int mWidth;
		internal int mPosition = -1; // last draw position


		public NxTab() {
			mText = "";
			mImage = new NxImageProp(this);
			// The image property gets this tab as its image list source, and its Changed event is
			// forwarded as a resizing change.
			mImage.Changed += OnImageChanged;
		}
		public NxTab(string text)
			: this() {
			mText = text;
		}
		public NxTab(string text, System.Drawing.Image image)
			: this(text) {
			mImage.Image = image;
		}
		public NxTab(string text, int iconindex)
			: this(text) {
			mImage.ImageIndex = iconindex;
		}
		void OnImageChanged(object sender, EventArgs e) {
			OnChanged(true);
		}
		void OnChanged(bool needresize) {
			if (mTabBar != null) mTabBar.OnTabsChanged(needresize);
		}

		[Browsable(false)]
		public NxTabBarBase TabBar {
			get {
				return mTabBar;
			}
		}

		[Category("Appearance")]
		public string Text {
			get {
				return mText;
			}
			set {
				mText = value;
				OnChanged(true);
			}
		}
		[Category("Appearance")]
		[DefaultValue("")]
		public string Tooltip {
			get {
				return mTooltip;
			}
			set {
				mTooltip = value;
			}
		}

		[Category("Appearance")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public NxImageProp Image {
			get {
				return mImage;
			}
		}
		/// <summary>
		/// Designer naming pattern for the Image property: it is written only when not empty, and
		/// reset clears it.
		/// </summary>
		public bool ShouldSerializeImage() {
			return !mImage.IsEmpty;
		}
		public void ResetImage() {
			mImage.Clear();
		}

		[DefaultValue(typeof(Color), "")]
		[Category("Appearance")]
		public Color CustomBackColor {
			get {
				return mCustomBackColor;
			}
			set {
				mCustomBackColor = value;
				OnChanged(false);
			}
		}
		[Category("Appearance")]
		[DefaultValue(typeof(Color), "")]
		public Color CustomForeColor {
			get {
				return mCustomForeColor;
			}
			set {
				mCustomForeColor = value;
				OnChanged(false);
			}
		}
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public int Index {
			get {
				if (mTabBar == null) return -1;
				return mTabBar.Tabs.IndexOf(this);
			}
			set {
			}
		}
		public void Select() {
		}

		public override string ToString() {
			return mText;
		}

		#region INxImageListSource Members

		/// <summary>
		/// The index argument is ignored; every image index resolves against the owning bar's list.
		/// </summary>
		ImageList INxImageListSource.GetImageList(int index) {
			if (mTabBar != null) return mTabBar.Images;
			return null;
		}

		#endregion
	}

}
