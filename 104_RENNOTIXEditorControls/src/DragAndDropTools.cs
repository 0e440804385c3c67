/*
 * Turns the data carried by a drag operation into a list of ResourceIDs, taken either directly
 * from an in-program List<ResourceID> payload or from Explorer file paths converted through the
 * ResourceDatabase singleton. Both overloads empty and refill a list owned by the caller and
 * report whether anything usable was found. Only the first overload filters by extension.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using System.Windows.Forms;

namespace RENNOTIX.Editor.Controls
{
    public static class DragAndDropTools
    {
        /// <summary>
        /// Gets ResourceIDs from a DragEventArgs originated from a dragging operation.
        /// </summary>
        /// <remarks>
        /// It handles conversion of physical file names to ResourceIDs, when the drag source is Windows Explorer.
        /// </remarks>
        public static bool TryGetResourceIDsFromDragOperation(DragEventArgs e, List<ResourceID> draggedIDs, params string[] allowedExtensions)
        {
            // The caller's list is reused across calls, so it is emptied first. A drag with
            // nothing usable leaves it empty and returns false.
            draggedIDs.Clear();

            var dataObject = e.Data;

            if (dataObject.GetDataPresent(typeof(List<ResourceID>)))
            {
                var idsList = dataObject.GetData(typeof(List<ResourceID>)) as List<ResourceID>;

                // Extensions are compared without their dot and with case-sensitive equality, so
                // an allowed "dds" matches "tex.dds" but not "tex.DDS".
                draggedIDs.AddRange(idsList.Where(id => allowedExtensions.Contains(Path.GetExtension(id.CharacteristicName).TrimStart('.'))));
            }
            else if (dataObject.GetDataPresent(DataFormats.FileDrop))
            {
                var fileNames = dataObject.GetData(DataFormats.FileDrop) as string[];

                // Paths are filtered before conversion, so files with other extensions never reach
                // the resource database.
                var ids = fileNames.Where(fp => allowedExtensions.Contains(Path.GetExtension(fp).TrimStart('.'))).
                    Select(fp => Singleton<ResourceDatabase>.Instance.ConvertFilePathToResourceID(fp));

                // Paths the database can't map come back null and are dropped, as are IDs whose
                // protocol isn't "assembly".
                draggedIDs.AddRange(ids.Where(id => id != null && id.ProtocolName == "assembly"));
            }

            return draggedIDs.Count > 0;
        }

        /// <summary>
        /// Works like the filtering overload but accepts every extension, and copies the internal
        /// list format whole.
        /// </summary>
        public static bool TryGetResourceIDsFromDragOperation(DragEventArgs e, List<ResourceID> draggedIDs)
        {
            draggedIDs.Clear();

            var dataObject = e.Data;

            if (dataObject.GetDataPresent(typeof(List<ResourceID>)))
            {
                var idsList = dataObject.GetData(typeof(List<ResourceID>)) as List<ResourceID>;

                draggedIDs.AddRange(idsList);
            }
            else if (dataObject.GetDataPresent(DataFormats.FileDrop))
            {
                var fileNames = dataObject.GetData(DataFormats.FileDrop) as string[];

                var ids = fileNames.Select(fp => Singleton<ResourceDatabase>.Instance.ConvertFilePathToResourceID(fp));

                draggedIDs.AddRange(ids.Where(id => id != null && id.ProtocolName == "assembly"));
            }

            return draggedIDs.Count > 0;
        }
    }
}
