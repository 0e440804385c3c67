/*
 * Shows an entity file in a debug view without keeping it alive. The file is held through a weak
 * reference, so each display property reads the target again and shows a placeholder text once it
 * has been collected.
 */
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RENNOTIX.Apps.Editor.View.Debug
{
	public class EntityFileViewModel : INotifyPropertyChanged
	{
		private const string NULL = "<null>";

		private readonly WeakReference<EntityFile> weakEntityFile;

		public EntityFileViewModel(EntityFile entityFile, bool isRegisteredInstance)
		{
			weakEntityFile = new WeakReference<EntityFile>(entityFile);
			IsRegisteredInstance = isRegisteredInstance;
		}

		public string Name => EntityFile != null ? EntityFile.Name : NULL;

		/// <summary>
		/// The file path is looked up from the resource ID through the shared resource database on
		/// every read.
		/// </summary>
		public string FileName => EntityFile != null ? Singleton<ResourceDatabase>.Instance.ConvertResourceIDToFilePath(EntityFile.ResourceID) : NULL;

		public string ResourceID => EntityFile != null ? EntityFile.ResourceID.ToString() : NULL;

		public string Type => EntityFile != null ? EntityFile.GetType().Name : NULL;

		public bool IsRegisteredInstance { get; private set; }

		public EntityFile EntityFile
		{
			get
			{
				EntityFile entityFile = null;
				// TryGetTarget leaves the variable null when the target is gone, so callers get
				// null rather than an exception.
				weakEntityFile.TryGetTarget(out entityFile);
				return entityFile;
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
