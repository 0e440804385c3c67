using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xceed.Grid;
using System.Drawing;
using RENNOTIX.Apps.Editor.View.ResourceProfiler.Properties;
using RENNOTIX.Base.Model.EngineResourceGraph;
using System.Drawing.Drawing2D;
using RENNOTIX.Base.Model.Budgets;
using Xceed.Grid.Viewers;
using TelmeVex;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Apps.Editor.View.ResourceProfiler.CellViewerManagers
{
    /// <summary>
    /// Shows graph nodes, resources, entities and modules as text. It tints data cells by diff
    /// state and partition membership, and can decorate cells with a shortcut icon.
    /// </summary>
    internal sealed class RuntimeResourceGraphNodeCellViewerManager : CellViewerManager
    {
        /// <summary>
        /// Sorts on the same text the cell shows, ignoring case under the current culture. This
        /// keeps the sort order the same as what the user reads.
        /// </summary>
        private sealed class LexicalComparer : IComparer
        {
            public int Compare(Object x, Object y)
            {
                string xstring = RuntimeResourceGraphNodeCellViewerManager.ToString(x),
                       ystring = RuntimeResourceGraphNodeCellViewerManager.ToString(y);

                return string.Compare(xstring, ystring, StringComparison.CurrentCultureIgnoreCase);
            }
        }
        public static readonly IComparer Comparer = new LexicalComparer();

        private const string ASSEMBLY_RESOURCE_PREFIX = "assembly:/";
        private static readonly Color BRIGHT_GREEN = Color.FromArgb(30, 150, 0);

        private readonly IRuntimeResourceGraphNodeCellViewerManagerHost view;
        private Bitmap image;

        public RuntimeResourceGraphNodeCellViewerManager(bool shortCutOverlay, IRuntimeResourceGraphNodeCellViewerManagerHost view)
        {
            this.view = view;
            // The icon is only set when the overlay is requested. Otherwise the image stays null
            // and no icon is drawn.
            if (shortCutOverlay)
            {
                image = Resources.UserReference;
                image.MakeTransparent(Color.Magenta);

                ImageArea = ImageArea.Left;
            }
        }

        public static string ToString(object value)
        {
            // A null value and DBNull give different texts. Any type not listed falls through to
            // an "Unknown type" string instead of throwing.
            if (value == null)
                return "NULL";
            else if (value is DBNull)
                return RuntimeResourceView.NULL_STRING;
            else if (value is string)
                return (string)value;
            else if (value is EntityNode)
                return ((EntityNode)value).Path;
            else if (value is ModuleNode)
                return ((ModuleNode)value).ID.ToString();
            else if (value is IRuntimeResourceListItem)
            {
                ResourceID id = ((IRuntimeResourceListItem)value).ID;

                return ToFriendlyString(id);
            }

            return "Unknown type " + value.GetType();
        }

        public static string ToFriendlyString(ResourceID id)
        {
            // A derived resource is named after its source root, with the derivation appended
            // below.
            ResourceID sourceID = id.IsDerived ? id.SourceResourceID : id;
            string root = sourceID.Root.ToString();

            // Special case if this is an assembly resource
            bool isAssemblyResource = root.StartsWith(ASSEMBLY_RESOURCE_PREFIX, StringComparison.OrdinalIgnoreCase);
            StringBuilder sb = new StringBuilder();
            // The assembly prefix is cut off, so "assembly:/Foo/Bar" is shown as "Foo/Bar".
            if (isAssemblyResource)
                sb.Append(root, ASSEMBLY_RESOURCE_PREFIX.Length, root.Length - ASSEMBLY_RESOURCE_PREFIX.Length);  // Substring
            else
                sb.Append(root);

            // Strip any possible leading slashes
            string parameters = sourceID.RootParameters;
            // Only one leading slash is removed.
            if (parameters.StartsWith("/"))
                parameters = parameters.Substring(1);

            if (parameters != "")
                sb.Append(" ").Append(parameters);

            // Example: root "Tex/Wall", root parameters "/hi", extension "tex", parameters
            // ["lod0"] gives "Tex/Wall hi => tex lod0".
            if (id.IsDerived)  // Display derived resources as such
            {
                sb.Append(" => ").Append(id.PlatformNeutralExtension);

                List<string> parms = id.Parameters;
                if (parms.Count > 0)
                {
                    foreach (string parm in parms)
                        sb.Append(" ").Append(parm);
                }
            }

            return sb.ToString();
        }

        protected override string GetTextCore(object value, CellTextFormatInfo formatInfo, GridElement gridElement)
        {
            if (gridElement is DataCell)
            {
                // Text lookup is also where the cell's fore colour is set, because it runs for
                // every cell that is drawn.
                DataRow row = (DataRow)((Cell)(DataCell)gridElement).ParentRow;
                IRuntimeResourceGraphNode oldNode = RuntimeResourceGrid.GetRowGraphNode(row, DataVersion.Old);
                IRuntimeResourceGraphNode newNode = RuntimeResourceGrid.GetRowGraphNode(row, DataVersion.New);
                
                Color brightColor = SystemColors.ControlText;
                // A node present only in Old is shown red. A node present only in New
                // is shown green. All other nodes keep the normal text colour.
                if (view.IsShowingDiff)
                {
                    if (oldNode != null && newNode == null)
                        brightColor = Color.DarkRed;
                    else if (oldNode == null && newNode != null)
                        brightColor = BRIGHT_GREEN;
                }

                Partition partition = view.PartitionFilter;

                bool inOldPartition = false;
                if (oldNode != null)
                    inOldPartition = oldNode.IsPartOfPartition(partition);
                bool inNewPartition = false;
                if (newNode != null)
                    inNewPartition = newNode.IsPartOfPartition(partition);

                // A row outside the partition filter in both versions is dimmed halfway toward the
                // window background colour.
                if (inOldPartition || inNewPartition)
                    gridElement.ForeColor = brightColor;
                else
                    gridElement.ForeColor = NxColors.ColorLerp(brightColor, SystemColors.Window, 0.5f);
            }

            return ToString(value);
        }

        /// <summary>
        /// This is null unless the overlay was requested.
        /// </summary>
        protected override Image GetImageCore(object value, CellImageFormatInfo formatInfo, GridElement gridElement)
        {
            // We always return the same image. In theory this one could
            // be smarter and only return the image if the row contains
            // references to ORIGINAL MEDIA, but because that would
            // require reworking the viewer's image cache a bit I'm
            // choosing to ignore that fact. In any event it shouldn't
            // do anything other than cause an extra decoration on every
            // cell, if we did want to check and didn't clear the cache
            // appropriately.
            return image;
        }
    }
}
