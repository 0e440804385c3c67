using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using RENNOTIX.Apps.Editor.View.AssetBrowser.ViewModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;

namespace RENNOTIX.Apps.Editor.View.AssetBrowser.Business
{
	/// <summary>
	/// Loads preview images of resources on the asset task scheduler and keeps them until the
	/// resources are released. Only bitmap files can be decoded here; other resources have none.
	/// </summary>
	public class PreviewImageManager
	{
		private static readonly string[] TEXTURE_EXTENSIONS = { "tex", "texture" };
		private static readonly string[] BITMAP_EXTENSIONS = { "bmp", "png", "jpg", "jpeg", "gif", "tif", "tiff" };
		private static readonly string[] PRIM_EXTENSIONS = { "prim" };

		private readonly AssetTaskScheduler scheduler;
		private readonly Dictionary<ResourceID, BitmapImage> previewImages = new Dictionary<ResourceID, BitmapImage>();
		private readonly HashSet<ResourceID> pendingLoads = new HashSet<ResourceID>();

		public PreviewImageManager(AssetTaskScheduler scheduler)
		{
			this.scheduler = scheduler;
		}

		public static bool IsTextureExtension(string extension)
		{
			return Matches(extension, TEXTURE_EXTENSIONS);
		}

		public static bool IsBitmapExtension(string extension)
		{
			return Matches(extension, BITMAP_EXTENSIONS);
		}

		public static bool IsPrimExtension(string extension)
		{
			return Matches(extension, PRIM_EXTENSIONS);
		}

		/// <summary>
		/// The loaded preview of the resource, or null. A bitmap resource not loaded yet is queued,
		/// and the view model is told when its image is there.
		/// </summary>
		internal BitmapImage GetPreviewImage(ResourceViewModel resource)
		{
			var id = resource.ID;
			if (id == null)
				return null;
			BitmapImage image;
			if (previewImages.TryGetValue(id, out image))
				return image;
			if (!IsBitmapExtension(id.Extension) || !pendingLoads.Add(id))
				return null;

			scheduler.EnqueueTask(() => LoadBitmap(id))
				.ContinueWith(task =>
				{
					// A release while loading drops the result.
					if (!pendingLoads.Remove(id) || task.Result == null)
						return;
					previewImages[id] = task.Result;
					resource.OnPreviewImageLoaded();
				}, TaskScheduler.FromCurrentSynchronizationContext());
			return null;
		}

		public void ReleasePreviewImages(IEnumerable<ResourceViewModel> resources)
		{
			foreach (var id in resources.Select(x => x.ID).Where(x => x != null))
			{
				previewImages.Remove(id);
				pendingLoads.Remove(id);
			}
		}

		private static BitmapImage LoadBitmap(ResourceID id)
		{
			var path = id.GetFilePathFromResourceDatabase();
			if (string.IsNullOrEmpty(path) || !File.Exists(path))
				return null;
			var image = new BitmapImage();
			image.BeginInit();
			image.CacheOption = BitmapCacheOption.OnLoad;
			image.UriSource = new Uri(Path.GetFullPath(path));
			image.EndInit();
			image.Freeze();
			return image;
		}

		/// <summary>
		/// Platform extensions ("pc_tex") are matched by their platform-neutral part.
		/// </summary>
		private static bool Matches(string extension, string[] extensions)
		{
			if (string.IsNullOrEmpty(extension))
				return false;
			int separator = extension.IndexOf('_');
			var neutral = separator < 0 ? extension : extension.Substring(separator + 1);
			return extensions.Contains(neutral, StringComparer.OrdinalIgnoreCase);
		}
	}
}
