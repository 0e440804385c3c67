/*
 * Shows a list of StreamingPolicy values in one grid cell as a joined label plus a single icon.
 * Labels and icons live in static maps filled once by the static constructor and shared by every
 * instance. Text and sorting both go through the private ToString, so a column sorted with
 * Comparer is ordered by the same text the user sees.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using RENNOTIX.Base.Model.EngineResourceGraph;
using RENNOTIX.Apps.Editor.View.ResourceProfiler.Properties;
using RENNOTIX.Tools.G2Utility;
using Xceed.Grid;
using Xceed.Grid.Viewers;

namespace RENNOTIX.Apps.Editor.View.ResourceProfiler.CellViewerManagers
{
    /// <summary>
    ///   Text and image manager for displaying a cell containg a <see
    ///   cref="StreamingPolicy"/> list value
    /// </summary>
    internal sealed class StreamingPolicyListCellViewerManager : CellViewerManager
    {
        /// <summary>
        /// Orders two cell values by their displayed text, ignoring case under the current culture.
        /// </summary>
        private sealed class LexicalComparer : IComparer
        {
            public int Compare(Object x, Object y)
            {
                string xstring = StreamingPolicyListCellViewerManager.ToString(x),
                       ystring = StreamingPolicyListCellViewerManager.ToString(y);

                return string.Compare(xstring, ystring, StringComparison.CurrentCultureIgnoreCase);
            }
        }
        /// <summary>
        /// One stateless comparer instance is shared through the Comparer property.
        /// </summary>
        private static readonly LexicalComparer comparer = new LexicalComparer();
        public static IComparer Comparer { get { return comparer; } }

        /// <summary>
        /// Static so the maps are built once per process rather than once per grid column.
        /// </summary>
        private static readonly Dictionary<StreamingPolicy, Image> images = new Dictionary<StreamingPolicy, System.Drawing.Image>();
        private static readonly Dictionary<StreamingPolicy, string> names = new Dictionary<StreamingPolicy, string>();
        private static readonly string nullString = RuntimeResourceView.NULL_STRING;

        /// <summary>
        /// Every policy later passed to ToString or GetImageCore must have an entry here, or the
        /// dictionary lookup throws KeyNotFoundException.
        /// </summary>
        static StreamingPolicyListCellViewerManager()
        {
            names[StreamingPolicy.NonStreamable]       = "Non-streamable";
            names[StreamingPolicy.Streamable]           = "Streamable";
            names[StreamingPolicy.EntityType]          = "Entity type";
            names[StreamingPolicy.MediaStreamable]     = "Media streamable";
            names[StreamingPolicy.OnDemandStreamable] = "On-demand streamable";

            images[StreamingPolicy.NonStreamable]       = Properties.Resources.StreamingPolicy_NonStreamable;
            images[StreamingPolicy.Streamable]           = Properties.Resources.StreamingPolicy_Streamable;
            images[StreamingPolicy.EntityType]          = Properties.Resources.StreamingPolicy_EntityType;
            images[StreamingPolicy.MediaStreamable]     = Properties.Resources.StreamingPolicy_MediaStreamable;
            images[StreamingPolicy.OnDemandStreamable] = Properties.Resources.StreamingPolicy_MediaStreamable;
        }

        public StreamingPolicyListCellViewerManager()
        {
            // Fixes the drawn icon at 16 by 16 pixels, whatever the size of the resource bitmaps.
            ImageSize = new Size(16, 16);
            ImageArea = ImageArea.Left;
        }

        protected override string GetTextCore(object value, CellTextFormatInfo formatInfo, GridElement gridElement)
        {
            return ToString(value);
        }

        protected override Image GetImageCore(object value, CellImageFormatInfo formatInfo, GridElement gridElement)
        {
            // DBNull and null both get no icon, matching the null string that ToString returns for
            // them.
            if (value is System.DBNull)
                return null;
            else if (value == null)  // Deleted row
                return null;
            
            // Any other value must be an IList<StreamingPolicy>, or the cast throws
            // InvalidCastException. An empty list gives no icon, one policy gives its own icon,
            // and two or more give the shared Mixed icon.
            IList<StreamingPolicy> streamingPolicies = (IList<StreamingPolicy>)value;
            if (streamingPolicies.Count == 0)
                return null;
            else if (streamingPolicies.Count == 1)
                return images[streamingPolicies[0]];
            else
                return Resources.StreamingPolicy_Mixed;
        }

        /// <summary>
        /// Shared by GetTextCore and the comparer, so displayed and sorted text always agree.
        /// </summary>
        private static string ToString(object value)
        {
            if (value is System.DBNull)
                return nullString;
            else if (value == null)  // Deleted row
                return nullString;

            IList<StreamingPolicy> streamingPolicies = (IList<StreamingPolicy>)value;
            // Labels keep the list order, so [Streamable, EntityType] becomes "Streamable and
            // Entity type".
            return StringUtil.Join(" and ", streamingPolicies.Select(delegate(StreamingPolicy streamingPolicy) { return names[streamingPolicy]; }));
        }
    }
}
