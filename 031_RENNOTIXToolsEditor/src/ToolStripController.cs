/*
 * Remembers which ToolStripPanel each tool strip sat in, and where, and restores that layout. The
 * constructor reads the layout file once into a map keyed by strip name. Strips added later go to
 * their saved panel and location, or are joined to the default panel. Strips added before any
 * panel exists are queued and placed when a panel is registered. StoreSettings writes the current
 * layout of all registered panels back to the file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using RENNOTIX.Tools.Trace;

namespace RENNOTIX.Tools.Editor
{
    class ToolStripController
    {
        /// <summary>
        /// Empty until the first panel is registered, which then becomes the default.
        /// </summary>
        private string m_defaultPanel;
        Dictionary<string, ToolStripPanel> m_Panels = new Dictionary<string, ToolStripPanel>();
        /// <summary>
        /// Saved layout keyed by strip name; filled only from the file at construction.
        /// </summary>
        Dictionary<string, ToolStripInfo> m_ToolStrips = new Dictionary<string, ToolStripInfo>();
        /// <summary>
        /// Strips waiting for a panel; emptied by FlushDirty.
        /// </summary>
        List<ToolStrip> m_DirtyList = new List<ToolStrip>();
        String m_sPersistFile;


        /// <summary>
        /// A missing file leaves the map empty, so every strip goes to the default panel.
        /// </summary>
        public ToolStripController(String persistFile)
        {
            m_sPersistFile = persistFile;
            m_defaultPanel = string.Empty;
            if (File.Exists(m_sPersistFile))
            {
                LoadSettingsFrom(m_sPersistFile);
            }
        }

        public void StoreSettings()
        {
            SaveSettingsTo(m_sPersistFile);
        }

        public string DefaultPanel
        {
            get { return m_defaultPanel; }
            // Accepts only registered panel ids; an unknown id is logged and the previous default
            // kept.
            set
            {
                if (m_Panels.ContainsKey(value))
                {
                    m_defaultPanel = value;
                }
                else
                {
                    TraceSink.TraceWarning("Editor", "Ignoring default panel value {0}, since panel does not exist", value);
                }
            }
        }

        /// <summary>
        /// Adds a toolstrip container to the ToolStripController using the format
        ///   container.Name + .[Top,Left,Right,Bottom]
        ///   e.g MyControls.Top
        /// </summary>
        /// <param name="container"></param>
        public void AddContainer(ToolStripContainer container)
        {
            String panelGroup = container.Name;
            // Layout stays suspended while panels register and queued strips move;
            // ResumeLayout(true) then forces one layout pass.
            container.SuspendLayout();
            container.TopToolStripPanel.SuspendLayout();
            container.BottomToolStripPanel.SuspendLayout();
            container.LeftToolStripPanel.SuspendLayout();
            container.RightToolStripPanel.SuspendLayout();

            // Top is registered first, so it becomes the default when no panel existed before.
            InternalAddPanel(panelGroup + ".Top", container.TopToolStripPanel);
            InternalAddPanel(panelGroup + ".Bottom", container.BottomToolStripPanel);
            InternalAddPanel(panelGroup + ".Left", container.LeftToolStripPanel);
            InternalAddPanel(panelGroup + ".Right", container.RightToolStripPanel);

            FlushDirty();

            container.TopToolStripPanel.ResumeLayout();
            container.BottomToolStripPanel.ResumeLayout();
            container.LeftToolStripPanel.ResumeLayout();
            container.RightToolStripPanel.ResumeLayout();
            container.ResumeLayout(true);
        }

        /// <summary>
        /// Registers a toolstrippanel with the controller
        /// </summary>
        /// <param name="panel">Panel to manage</param>
        public void AddPanel(ToolStripPanel panel)
        {
            panel.SuspendLayout();
            InternalAddPanel(panel.Name, panel);
            FlushDirty();
            panel.ResumeLayout();
        }

        /// <summary>
        /// Add a ToolStrip to the controller's management.
        /// </summary>
        /// <param name="strip"></param>
        public void AddToolStrip(ToolStrip strip)
        {
            // Strips arriving before any usable panel are queued rather than dropped.
            if (m_Panels.Count == 0 || DefaultPanel == string.Empty)
            {
                m_DirtyList.Add(strip);
                return;
            }

            ToolStripInfo info;
            if (m_ToolStrips.TryGetValue(strip.Name, out info))
            {
                // A saved panel id that is not registered is logged, and the strip falls through
                // to the default panel.
                if (m_Panels.ContainsKey(info.panelId))
                {
                    strip.Location = info.location;
                    m_Panels[info.panelId].Controls.Add(strip);
                    strip.Location = info.location;
                    return;
                }
                else
                {
                    TraceSink.TraceWarning("Editor", "Panel {0} not found, trying to add ToolStrip: {1}", info.panelId, strip.Name);
                }
            }

            if (strip != null)
            {
                // Strips with no saved entry, or an unknown saved panel, are joined to row 2 of
                // the default panel.
                int size = 2;
                m_Panels[DefaultPanel].Join(strip, size);
            }
        }

        /// <summary>
        /// Registers a toolstrippanel with the controller.
        /// </summary>
        /// <param name="Id">Panel identifier. CAUTION: Saved settings refer to panels by this name.</param>
        /// <param name="panel">Panel to manage</param>
        void InternalAddPanel(String Id, ToolStripPanel panel)
        {
            // A duplicate id is logged and the panel is not registered again.
            if (m_Panels.ContainsKey(Id))
            {
                TraceSink.TraceWarning("Editor", "Panel {0} already exists in ToolStripController", Id);
                return;
            }

            // Remove existing tools in panel and make them dirty
            List<ToolStrip> existing = new List<ToolStrip>();
            foreach (Control child in panel.Controls)
            {
                if (m_ToolStrips.ContainsKey(child.Name) && child is ToolStrip)
                {
                    m_DirtyList.Add(child as ToolStrip);
                    existing.Add(child as ToolStrip);
                }
            }
            foreach (ToolStrip strip in existing)
            {
                panel.Controls.Remove(strip);
            }

            m_Panels.Add(Id, panel);

            if (m_defaultPanel == string.Empty)
            {
                m_defaultPanel = Id;
            }
        }

        /// <summary>
        /// Have toolstrips in the dirty list join the panels.
        /// </summary>
        void FlushDirty()
        {
            // Callers have just registered a panel, so the default is set and AddToolStrip places
            // each strip instead of appending to m_DirtyList mid-enumeration.
            foreach (ToolStrip strip in m_DirtyList)
            {
                AddToolStrip(strip);
            }
            m_DirtyList.Clear();
        }

        /// <summary>
        /// EnsureFolderExists runs outside the try, so its exceptions reach the caller. A read-only
        /// flag is cleared first, and failing to clear it is only logged. Only strips now inside
        /// registered panels are written, so saved entries for absent strips are lost.
        /// </summary>
        void SaveSettingsTo(String fileName)
        {
            EnsureFolderExists(fileName);

            try
            {
                try
                {
                    if (File.Exists(fileName) && (File.GetAttributes(fileName) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                    {
                        File.SetAttributes(fileName, FileAttributes.Normal);
                    }
                }
                catch (UnauthorizedAccessException e)
                {
                    TraceSink.TraceInfo("Editor", "Could not unset readonly flag on ToolStrip config file. Exception body\n" + e.ToString());
                }

                using( FileStream stream = new FileStream(fileName, FileMode.Create))
                {
                    using (XmlTextWriter w = new XmlTextWriter(stream, System.Text.Encoding.Unicode))
                    {
                        w.Formatting = Formatting.Indented;
                        w.WriteStartDocument();
                        w.WriteStartElement("ToolStrips");
                        foreach (string panelId in m_Panels.Keys)
                        {
                            ToolStripPanel panel = m_Panels[panelId];
                            foreach (Control c in panel.Controls)
                            {
                                if (c is ToolStrip)
                                {
                                    // Child order must stay Name, Left, Top, Width, Height, Panel,
                                    // because LoadSettingsFrom reads them by position.
                                    w.WriteStartElement("Strip");
                                    w.WriteElementString("Name", c.Name);
                                    w.WriteElementString("Left", c.Location.X.ToString());
                                    w.WriteElementString("Top", c.Location.Y.ToString());
                                    w.WriteElementString("Width", c.Size.Width.ToString());
                                    w.WriteElementString("Height", c.Size.Height.ToString());
                                    w.WriteElementString("Panel", panelId);
                                    w.WriteEndElement();
                                }
                            }
                        }
                        w.WriteEndElement();
                        w.WriteEndDocument();
                    }
                }
            }
            catch(IOException e)
            {
                // Write failures are logged at info level and the old file may be left truncated
                // by FileMode.Create.
                TraceSink.TraceInfo("Editor", "Could not write ToolStrip config file. Exception body\n" + e.ToString());
            }
        }

        void EnsureFolderExists(String fileName)
        {
            String path = Path.GetDirectoryName(fileName);
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        /// <summary>
        /// Any failure, including a malformed file or a duplicate strip name rejected by
        /// Dictionary.Add, is logged and stops reading; entries read before it stay in the map.
        /// </summary>
        void LoadSettingsFrom(String fileName)
        {
            try
            {
                using (FileStream stream = new FileStream(fileName, FileMode.Open))
                {
                    using (XmlTextReader r = new XmlTextReader(stream))
                    {
                        r.DtdProcessing = DtdProcessing.Prohibit;
                        // Skipping whitespace lets the NodeType check see the next element or the
                        // closing ToolStrips tag directly.
                        r.WhitespaceHandling = WhitespaceHandling.None;
                        r.MoveToContent();
                        r.ReadStartElement("ToolStrips");
                        String name, panel;
                        int left, top, width, height;
                        // Loops until the closing ToolStrips tag; each pass consumes one whole
                        // Strip element.
                        while (r.NodeType != XmlNodeType.EndElement)
                        {
                            r.ReadStartElement("Strip");
                            name = r.ReadElementString();
                            left = Convert.ToInt32(r.ReadElementString(), CultureInfo.InvariantCulture);
                            top = Convert.ToInt32(r.ReadElementString(), CultureInfo.InvariantCulture);
                            width = Convert.ToInt32(r.ReadElementString(), CultureInfo.InvariantCulture);
                            height = Convert.ToInt32(r.ReadElementString(), CultureInfo.InvariantCulture);
                            panel = r.ReadElementString();

                            m_ToolStrips.Add(name, new ToolStripInfo(name, panel, new Point(left, top), new Size(width, height)));

                            r.ReadEndElement();
                        }
                        r.ReadEndElement();
                    }
                }
            }
            catch (Exception e)
            {
                TraceSink.TraceWarning("Editor", "Caught exception while loading toolstrip settings: {0}", e.ToString());
            }
        }

        /// <summary>
        /// Placement uses only panelId and location.
        /// </summary>
        private struct ToolStripInfo
        {
            public string stripId;
            public string panelId;
            public Point location;
            public Size size;

            public ToolStripInfo(string id, string panel, Point loc, Size s)
            {
                this.stripId = id;
                this.panelId = panel;
                this.location = loc;
                this.size = s;
            }
        }

        private class ToolStripCompare : IComparer<ToolStrip>
        {
            /// <summary>
            /// Orders by Left descending: A.Left 10 and B.Left 50 give 40, so A sorts after B.
            /// </summary>
            public int Compare(ToolStrip A, ToolStrip B)
            {
                return B.Left - A.Left;
            }
        }

    }
}
