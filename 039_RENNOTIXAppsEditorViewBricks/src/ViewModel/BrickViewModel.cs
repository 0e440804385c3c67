/*
 * Wraps a BrickFile for display in the brick lists and computes names, counts and reference lists
 * from the file on each read instead of storing them. The static constructor pairs each file
 * property name with the view properties derived from it, matching the getters below. Invalidate
 * announces a change to all properties at once. Reference lists and HasBackReferences rely on the
 * IBrickViewModelManager for related view models and the main file.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.G2Utility;


namespace RENNOTIX.Apps.Editor.View.Bricks.ViewModel
{
	public class BrickViewModel : ViewModelBase<BrickViewModel>
	{
		static BrickViewModel()
		{
			AddPropertyMapping("BrickReferences", "Referenced", "ReferenceCount");
			AddPropertyMapping("BrickBackReferences", "BackReferenced", "BackReferenceCount", "HasBackReferences");
		    AddPropertyMapping("RootEntities", "Name");
		    AddPropertyMapping("IsReadOnly", "IsReadOnly");
		}

		private readonly IBrickViewModelManager brickViewModelManager;

		public BrickViewModel(IBrickViewModelManager brickViewModelManager_, BrickFile brickFile)
		  : base(brickFile)
		{
			brickViewModelManager = brickViewModelManager_;

			BrickFile = brickFile;
			IsValidReference = true;
		}

		public string Name {
		    // Appends " (empty)" when the file has no root entities, e.g. "Rocks (empty)".
		    get { return string.Format("{0}{1}", BrickFile.Name, BrickFile.RootEntities.IsEmpty() ? " (empty)" : ""); }
		}

		public string ResourceIDString {
            get { return BrickFile.ResourceID.ToString(); }
		}

		public bool IsReadOnly {
			get { return BrickFile.IsReadOnly; }
		}

		public bool HasBackReferences {
		    // The main file counts as having back references even when it has none; it is matched
		    // by reference against the manager's MainFile.
		    get { return BrickFile.BrickBackReferences.Any() || BrickFile == brickViewModelManager.MainFile; }
		}

		public int EntityCount {
			// Counts every entity under every root through AllEntitiesRecursive, not only the
			// roots.
			get { return BrickFile.RootEntities.SelectMany(re => re.AllEntitiesRecursive).Count(); }
		}

		/// <summary>
		/// Zero becomes null so empty counts show blank instead of "0"; 3 gives "3".
		/// </summary>
		private static string FormatZero(int value)
		{
			return value == 0 ? null : value.ToString();
		}

		public string ReferenceCount {
            get { return FormatZero(BrickFile.BrickReferences.Count()); }
		}

		public string BackReferenceCount {
            get { return FormatZero(BrickFile.BrickBackReferences.Count()); }
		}

		public string PropertyOverridesCount {
            get { return FormatZero(BrickFile.PropertyOverrides.Count()); }
		}

		public string OverrideDeletesCount {
			get { return FormatZero(BrickFile.OverrideDeletes.Count()); }
		}

		public IEnumerable<BrickViewModel> Referenced
		{
			get
			{
                // Lazy: the manager is asked for each view model only when the sequence is
                // enumerated, and again on every enumeration.
                return BrickFile.BrickReferences.Select(brickViewModelManager.GetBrickViewModel);
			}
		}

		public IEnumerable<BrickViewModel> BackReferenced
		{
			get
			{
                return BrickFile.BrickBackReferences.Select(brickViewModelManager.GetBrickViewModel);
			}
		}

		public string ReferenceTooltipText {
			// Shows the resource ID for a valid reference and otherwise the reason text.
			get { return IsValidReference ? ResourceIDString : InvalidReferenceReason; }
		}

	    public void Invalidate()
	    {
	        // An empty property name is the INotifyPropertyChanged signal that all properties
	        // changed.
	        RaisePropertyChanged("");
	    }

		public BrickFile BrickFile
		{
			get;
			private set;
		}

		public bool IsValidReference
		{
			get;
			set;
		}

		public string InvalidReferenceReason
		{
			get;
			set;
		}

        public DataGrid BrickBrowserList
	    {
            get { return brickViewModelManager.BrickBrowser; }
	    }

        public DataGrid BrickReferenceBrowserList
	    {
            get { return brickViewModelManager.BrickReferenceBrowser; }
	    }

        public DataGrid BrickReferencedList
        {
            get { return brickViewModelManager.BrickReferenced; }
        }
	}
}
