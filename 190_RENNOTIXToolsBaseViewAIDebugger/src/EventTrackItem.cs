using System;
using System.Collections.Generic;
using RENNOTIX.Tools.SequenceEditorControl;
using RENNOTIX.ToolsBase.Controls;
using System.Drawing;
using System.Xml;
using System.Globalization;
using RENNOTIX.ToolsBase.View.AIDebugger;
using RENNOTIX.Tools.Exchange;
using System.Windows.Forms;

namespace RENNOTIX.ToolsBase.View.AIDebugger
{
    /// <summary>
    /// This type allows items within an event track to appear colored and otherwise modified 
    /// based on certain events that may happen which should warrant special attention from
    /// the DBAI client
    /// </summary>
    public class EventTrackItem : ITrackItem, IDisposable, IHasToolTip, ISelectionItem
    {
        #region private fields
        TrackItemOptions flags;
        EventTrack track;
        bool disposed = false;
        #endregion

        #region constructor
        /// <summary>
        /// allows a new instance to be created out of the specified track type
        /// </summary>
        /// <param name="inTrack">the track type which shal own this instance</param>
        public EventTrackItem(ITrack inTrack) 
        {
            // Items start unbound, so CustomBackColor treats them as entity-less until Entity is
            // assigned.
            Entity = ER64.Null;
            // The cast throws InvalidCastException unless the owning track is an EventTrack.
            this.track = (EventTrack)inTrack;
            this.Start = 0.0;
            this.Length = 0.0;
            this.Options = TrackItemOptions.None;
            this.CompositeItem = false;
        }
        #endregion

        #region public properties
        /// <summary>
        /// returns the start of this track item
        /// </summary>
        public double Start
        {
            get;
            internal set;
        }

        /// <summary>
        /// gets the current text alignment of items in this track
        /// </summary>
        public TrackItemTextAlignment TextAlignment
        {
            get
            {
                if (Active)
                {
                    return TrackItemTextAlignment.Left;
                }
                else
                {
                    return TrackItemTextAlignment.Right;
                }
            }
        }

        /// <summary>
        /// override the base class and allow this event track item to add custom context menu commands
        /// </summary>
        /// <returns>a list of items based on this object's track type</returns>
        public IEnumerable<ToolStripItem> GetContextCommands()
        {
            List<ToolStripItem> commands = new List<ToolStripItem>();
            // Breaking needs an actor to assert on, so the command is offered only when the parent
            // group has one.
            if (!(this.Track as EventTrack).ParentTrackGroup.Actor.IsNull) 
            {
                commands.Add(new ToolStripMenuItem("Break here", null, OnBreakHere) { Enabled = true });
            }
            EventTrack et = track as EventTrack;
            // The three activation commands appear only for the track's current ActiveItem on a
            // generic track, and always together.
            if (et.ActiveItem == this && et.IsGenericTrack)
            {
                commands.Add(new ToolStripMenuItem("Activate Item", null, OnActivateItem) { Enabled = true });
            }
            if (et.ActiveItem == this && et.IsGenericTrack)
            {
                commands.Add(new ToolStripMenuItem("Auto Activate Item", null, OnAutoActivateItem) { Enabled = true });
            }
            if (et.ActiveItem == this && et.IsGenericTrack)
            {
                commands.Add(new ToolStripMenuItem("Clear Auto-Activate", null, OnClearAutoActivate) { Enabled = true });
            }
            return commands;
        }

        /// <summary>
        /// checks if this track item can be resized based on the provided size.
        /// </summary>
        /// <param name="wantedSize">the suggested size to resize this out to.. this takes the form of a reference, so you can correct its value if need be</param>
        /// <param name="suggestSize">if we should suggest what size should be wanted instead</param>
        /// <returns>true if this object can be resized as such; false otherwise</returns>
        public bool CanResize(ref double wantedSize, bool suggestSize)
        {
            return true;
        }

        /// <summary>
        /// causes the targetted item to become active, persisting through CPO
        /// </summary>
        /// <param name="sender">the owner of this message (not used)</param>
        /// <param name="e">the arguments of this message (not used)</param>
        public void OnActivateItem(object sender, EventArgs e)
        {
            (track as EventTrack).OwnerSequence.Owner.ActivateGenericTrack((track as EventTrack).ParentTrackGroup.GroupID, (track as EventTrack).TrackType);
        }

        /// <summary>
        /// Auto-activation is keyed by this item's DisplayText, so renaming an item changes what it
        /// matches.
        /// </summary>
        public void OnAutoActivateItem(object sender, EventArgs e)
        {
            (track as EventTrack).OwnerSequence.Owner.SetAutoActivateItem(this.DisplayText);
        }

        public void OnClearAutoActivate(object sender, EventArgs e)
        {
            (track as EventTrack).OwnerSequence.Owner.SetAutoActivateItem("");
        }

        /// <summary>
        /// sets a debugger breakpoint to activate based on this track item
        /// </summary>
        public void OnBreakHere(object sender, EventArgs e)
        {
            (track as EventTrack).OwnerSequence.Owner.SetActorAssert((this.Track as EventTrack).ParentTrackGroup.Actor, "ACTOR", true);
        }
        #endregion

        #region ITrackItem Members
        public double Length
        {
            get;
            set;
        }

        public TrackItemOptions Options
        {
            get
            {
                return flags;
            }
            protected set
            {
                flags = value;
            }
        }

        public bool AcceptsDraggedObjects
        {
            get { return true; }
        }

        public ITrack Track
        {
            get 
            {
                return this.track;
            }
        }

        public EventSequence OwnerSequence
        {
            get 
            {
                return track.OwnerSequence;
            }
        }

        public int LoopCount
        {
            get 
            {
                return 1;
            }
        }

        public string DisplayText
        {
            get;
            set;
        }

        public string Log
        {
            get;
            set;
        }

        public virtual TrackItemDisplayTextTruncate TruncateEnd
        {
            get
            {
                return TrackItemDisplayTextTruncate.Right;
            }
        }

        public string Tooltip
        {
            get;
            protected set;
        }
        #endregion

        #region ISelectionItem Members
        public string Comment
        {
            get
            {
                return "comment";
            }
            set
            {

            }
        }

        public string Name
        {
            get
            {
                return "item";
            }
            set
            {

            }
        }
        #endregion

        #region IHasCustomColor Members

        public virtual ITrackItemEditor Editor
        {
            get 
            {
                return null;
            }
        }

        public virtual Color CustomBackColor
        {
            get
            {
                // Precedence matters: composite wins over everything, then Active, then a bound
                // entity. ErrorItem turns an item red only when it is inactive, not composite and
                // has no entity.
                if (CompositeItem)
                {
                    return Color.MediumPurple;
                }

                if (Active)
                {
                    // Inside each activity state, an entity-bound item gets the stronger colour:
                    // Green over PaleGreen when active, BlueViolet when inactive.
                    if (Entity != ER64.Null)
                    {
                        return Color.Green;
                    }
                    else
                    {
                        return Color.PaleGreen;
                    }
                }
                else
                {
                    if (Entity != ER64.Null)
                    {
                        return Color.BlueViolet;
                    }
                    else
                    {
                        if (ErrorItem == false)
                        {
                            return Color.LightSteelBlue;
                        }
                        else
                        {
                            return Color.Red;
                        }
                    }
                }
            }
        }

        public virtual Color CustomForeColor
        {
            get
            {
                return Color.Empty;
            }
        }
        #endregion

        #region IHasErrors Members

        public IEnumerable<Base.Model.Errors.ErrorMessage> ErrorMessages
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public bool ErrorItem
        {
            get;
            set;
        }

        public bool CompositeItem
        {
            get;
            set;
        }

        public virtual bool HasErrors
        {
            get
            {
                return false;
            }
        }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// implements the actual dispose-logic in order to clean up memory
        /// </summary>
        /// <param name="disposing">if the object is actively being disposed of by the disposal method</param>
        protected virtual void Dispose(bool disposing)
        {
            // The flag is set even when disposing is false, so a later Dispose(true) will not
            // clear the track.
            if (!disposed)
            {
                if (disposing)
                {
                    // After this, Track returns null and OwnerSequence, CreateXmlNode and the menu
                    // handlers throw NullReferenceException.
                    track = null;
                }
            }
            disposed = true;
        }
        #endregion

        #region ICodeInjectorTrackItem Members
        /// <summary>
        /// returns if this track item is currently active or not
        /// </summary>
        public bool Active
        {
            get;
            set;
        }

        /// <summary>
        /// returns the current entity of this track item
        /// </summary>
        public ER64 Entity
        {
            get;
            set;
        }
        #endregion

        #region ISelectionItem (again) Members
        /// <summary>
        /// disposes of any memory that this type of item may currently be holding
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// outputs this object as an xml node to the outputted sequence file
        /// </summary>
        /// <param name="parentNode">the parent node that owns this node</param>
        /// <returns>a newly created node based on this instance</returns>
        public XmlNode CreateXmlNode(XmlNode parentNode)
        {
            // Attribute names here must match the ones LoadXmlNode reads; it requires every one of
            // them.
            XmlNode node = track.OwnerSequence.CreateXmlNode(parentNode, "EventTrackItem");
            track.OwnerSequence.CreateXmlAttribute(node, "name").Value = DisplayText;
            track.OwnerSequence.CreateXmlAttribute(node, "tooltip").Value = Tooltip;
            track.OwnerSequence.CreateXmlAttribute(node, "log").Value = Log;
            // Numbers are written with the invariant culture. LoadXmlNode reads them the same way,
            // falling back to the current culture for values that do not parse as invariant.
            track.OwnerSequence.CreateXmlAttribute(node, "start").Value = Start.ToString(CultureInfo.InvariantCulture);
            track.OwnerSequence.CreateXmlAttribute(node, "length").Value = Length.ToString(CultureInfo.InvariantCulture);
            // Booleans are written as lowercase "true"/"false" because LoadXmlNode compares
            // against "true" exactly.
            track.OwnerSequence.CreateXmlAttribute(node, "error").Value = ErrorItem ? "true" : "false";
            track.OwnerSequence.CreateXmlAttribute(node, "active").Value = Active ? "true" : "false";
            track.OwnerSequence.CreateXmlAttribute(node, "compositeitem").Value = CompositeItem ? "true" : "false";
            return node;
        }

        /// <summary>
        /// loads this track item as its expected xml input, from the specified node
        /// </summary>
        /// <param name="node">the node which this should read from</param>
        public void LoadXmlNode(XmlNode node)
        {
            // A null node leaves the item unchanged rather than resetting it.
            if (node == null)
            {
                return;
            }
            // A missing attribute makes the indexer return null, so .Value throws
            // NullReferenceException. Every attribute written by CreateXmlNode must be present.
            this.DisplayText = node.Attributes["name"].Value;
            this.Tooltip = node.Attributes["tooltip"].Value;
            this.Log = node.Attributes["log"].Value;
            // Start uses the internal setter here. A non-numeric value throws FormatException and
            // leaves the fields above already overwritten.
            this.Start = ParseDouble(node.Attributes["start"].Value);
            this.Length = ParseDouble(node.Attributes["length"].Value);
            // Any value other than exactly "true", including "True", reads as false.
            this.ErrorItem = node.Attributes["error"].Value == "true";
            this.Active = node.Attributes["active"].Value == "true";
            // Entity is not part of the node, so a loaded item keeps whatever Entity it had,
            // ER64.Null for a new one.
            this.CompositeItem = node.Attributes["compositeitem"].Value == "true";
        }

        internal static double ParseDouble(string value)
        {
            double result;
            if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
            {
                return result;
            }
            return double.Parse(value);
        }

        public TrackItemRangePaintInfo RangePaintInfo
        {
            get 
            {
                return null;
            }
        }

        public TrackItemBorderPaintInfo BorderPaintInfo
        {
            get 
            {
                return null;
            }
        }
        #endregion
    }
}
