using System;
using System.Collections.Generic;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using System.Windows.Forms;

namespace RENNOTIX.Editor.Controls
{
    /// <summary>
    /// This utility class handles data from both a program internal clipboard format(List[ResourceID])
    /// and the Windows external clipboard format (FileDrop). Strangely enough this makes already things easier than expected,
    /// since external File Format nontheless is handled by ResourceDB -- this means that our internal format don't have to be a mix of ResourceIDs & Files.
    /// This also makes ResourceID clipboard format cross applications!
    /// </summary>
    public static class ResourceClipboardUtil
    {
        /// <summary>
        /// Extracts a collection of IDs, if the <paramref name="dataObject"/> is compatible - returns an empty collection otherwise.
        /// </summary>
        public static IEnumerable<ResourceID> GetResourceIDsFromDataObject(IDataObject dataObject)
        {
            if (dataObject.GetDataPresent(typeof(List<ResourceID>)))
            {
                foreach (var id in (List<ResourceID>)dataObject.GetData(typeof(List<ResourceID>)))
                {
                    yield return id;
                }
            }
            else if (dataObject.GetDataPresent(typeof(ResourceID)))
            {
                // A single ResourceID on the clipboard yields one item.
                yield return (ResourceID)dataObject.GetData(typeof(ResourceID));
            }
            else if (dataObject.GetDataPresent(DataFormats.FileDrop))
            {
                // Dropped files the database cannot map are skipped, so the result can be empty
                // even when files were present.
                var fileDrops = (String[])dataObject.GetData(DataFormats.FileDrop, false);
                foreach (var fileDrop in fileDrops)
                {
                    var resourceID = Singleton<ResourceDatabase>.Instance.ConvertFilePathToResourceID(fileDrop);
                    if (resourceID != null)
                    {
                        yield return resourceID;
                    }
                }
            }
        }
    }
}
