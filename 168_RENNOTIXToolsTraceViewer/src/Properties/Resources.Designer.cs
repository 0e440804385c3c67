// Strongly typed access to Resources.resx. The images are blank placeholders.
using System.Drawing;
using System.Globalization;
using System.Resources;

namespace RENNOTIX.Tools.TraceViewer.Properties
{
	internal class Resources
	{
		private static ResourceManager resourceMan;
		private static CultureInfo resourceCulture;

		internal static ResourceManager ResourceManager
		{
			get
			{
				if (resourceMan == null)
				{
					resourceMan = new ResourceManager("RENNOTIX.Tools.TraceViewer.Properties.Resources", typeof(Resources).Assembly);
				}
				return resourceMan;
			}
		}

		internal static CultureInfo Culture
		{
			get { return resourceCulture; }
			set { resourceCulture = value; }
		}

		internal static Bitmap Action_Settings
		{
			get { return (Bitmap)ResourceManager.GetObject("Action_Settings", resourceCulture); }
		}

		internal static Bitmap Copy
		{
			get { return (Bitmap)ResourceManager.GetObject("Copy", resourceCulture); }
		}

		internal static Bitmap MarkAsTerminated
		{
			get { return (Bitmap)ResourceManager.GetObject("MarkAsTerminated", resourceCulture); }
		}

		internal static Bitmap ScrollLock
		{
			get { return (Bitmap)ResourceManager.GetObject("ScrollLock", resourceCulture); }
		}

		internal static Bitmap ShowMessage
		{
			get { return (Bitmap)ResourceManager.GetObject("ShowMessage", resourceCulture); }
		}

		internal static Bitmap TraceLevel_Error
		{
			get { return (Bitmap)ResourceManager.GetObject("TraceLevel_Error", resourceCulture); }
		}

		internal static Bitmap TraceLevel_Information
		{
			get { return (Bitmap)ResourceManager.GetObject("TraceLevel_Information", resourceCulture); }
		}

		internal static Bitmap TraceLevel_Print
		{
			get { return (Bitmap)ResourceManager.GetObject("TraceLevel_Print", resourceCulture); }
		}

		internal static Bitmap TraceLevel_Warning
		{
			get { return (Bitmap)ResourceManager.GetObject("TraceLevel_Warning", resourceCulture); }
		}

		internal static Bitmap arrow_refresh
		{
			get { return (Bitmap)ResourceManager.GetObject("arrow_refresh", resourceCulture); }
		}

		internal static Bitmap cancel
		{
			get { return (Bitmap)ResourceManager.GetObject("cancel", resourceCulture); }
		}

		internal static Bitmap control_play_blue
		{
			get { return (Bitmap)ResourceManager.GetObject("control_play_blue", resourceCulture); }
		}

		internal static Bitmap control_stop_blue
		{
			get { return (Bitmap)ResourceManager.GetObject("control_stop_blue", resourceCulture); }
		}

		internal static Bitmap cross
		{
			get { return (Bitmap)ResourceManager.GetObject("cross", resourceCulture); }
		}

		internal static Bitmap question_frame
		{
			get { return (Bitmap)ResourceManager.GetObject("question_frame", resourceCulture); }
		}
	}
}
