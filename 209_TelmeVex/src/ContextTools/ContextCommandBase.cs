using System.Collections;
using System.Drawing;

namespace TelmeVex.ContextTools
{
	/// <summary>
	/// A command offered on the context toolbar for the current targets; it is enabled when it
	/// applies to them.
	/// </summary>
	public abstract class ContextCommand
	{
		private readonly string mId;
		private readonly string mCaption;
		private readonly Image mImage;
		private readonly string mTooltip;
		private bool mEnabled;

		protected IEnumerable mTargets;

		protected ContextCommand(string id, string caption, Image image, string tooltip)
		{
			mId = id;
			mCaption = caption ?? "";
			mImage = image;
			mTooltip = tooltip ?? "";
		}

		public string Id { get { return mId; } }
		public string Caption { get { return mCaption; } }
		public Image Image { get { return mImage; } }
		public string Tooltip { get { return mTooltip; } }

		/// <summary>
		/// The caption is shown on the toolbar when there is one, and always when there is no image.
		/// </summary>
		public virtual bool ShowCaptionOnToolbar
		{
			get { return !string.IsNullOrEmpty(mCaption) || mImage == null; }
		}

		public bool Enabled
		{
			get { return mEnabled; }
		}

		/// <summary>
		/// The targets the command works on; setting them works out Enabled.
		/// </summary>
		public IEnumerable Targets
		{
			get { return mTargets; }
			set
			{
				mTargets = value;
				mEnabled = value != null && IsAppliableTo(value);
			}
		}

		protected abstract bool IsAppliableTo(IEnumerable targets);

		public abstract void Invoke();
	}
}
