// Strongly typed access to Resource1.resx. The images are blank placeholders.
using System.Drawing;
using System.Globalization;
using System.Resources;

namespace RENNOTIX.Tools.ResourceEditorHelpers
{
	internal class Resource1
	{
		private static ResourceManager resourceMan;
		private static CultureInfo resourceCulture;

		internal static ResourceManager ResourceManager
		{
			get
			{
				if (resourceMan == null)
				{
					resourceMan = new ResourceManager("RENNOTIX.Tools.ResourceEditorHelpers.Resource1", typeof(Resource1).Assembly);
				}
				return resourceMan;
			}
		}

		internal static CultureInfo Culture
		{
			get { return resourceCulture; }
			set { resourceCulture = value; }
		}

		internal static Bitmap page_white
		{
			get { return (Bitmap)ResourceManager.GetObject("page_white", resourceCulture); }
		}

		internal static Bitmap disk
		{
			get { return (Bitmap)ResourceManager.GetObject("disk", resourceCulture); }
		}

		internal static Bitmap disk_multiple
		{
			get { return (Bitmap)ResourceManager.GetObject("disk_multiple", resourceCulture); }
		}

		internal static Bitmap lock_go
		{
			get { return (Bitmap)ResourceManager.GetObject("lock_go", resourceCulture); }
		}

		internal static Bitmap wand
		{
			get { return (Bitmap)ResourceManager.GetObject("wand", resourceCulture); }
		}
	}
}
