/*
 * A sequence-tree node groups EventTrackGroup children under one name. It builds those children on
 * request, writes them to XML and reads them back, and forwards time updates down to them. The
 * three-argument constructor stores the owning EventSequence. That owner supplies XML node and
 * attribute creation and is handed to every child it creates. The parameterless constructor leaves
 * the owner null, so it has to be set before CreateXmlNode or CreateTrackGroup can work.
 */
using System.Drawing;
using System.Xml;
using RENNOTIX.Tools.Exchange;

namespace RENNOTIX.ToolsBase.View.AIDebugger 
{
    public class TrackGroup : SequenceNodeBase
    {
        public TrackGroup()
            : base( null )
        {
            bActive = true;
        }

        public TrackGroup( EventSequence owner, SequenceNodeBase parent, string name )
            : base( parent )
        {
            Name = name;
            bActive = true;

            ownerSequence = owner;
        }

        public override Color CustomBackColor
        {
            get
            {
                // Black
                return Color.Black;
            }
        }

        /// <summary>
        /// Each new group receives this group's owner sequence and this node as its parent before
        /// it is inserted as a sub node.
        /// </summary>
        public EventTrackGroup CreateTrackGroup( string name, string trackFilteringId, ER64 actor, bool bAutoCreateDefaultTrack, bool bAsFirst )
        {
            EventTrackGroup trackGroup = new EventTrackGroup( ownerSequence, this, bAutoCreateDefaultTrack );
            trackGroup.Name = name;
            trackGroup.Actor = actor;
            trackGroup.ID = trackFilteringId;

            InsertNode( trackGroup, bAsFirst ? FirstSubNode : null );

            return trackGroup;
        }

        public XmlNode CreateXmlNode( XmlNode parentNode )
        {
            XmlNode groupNode = ownerSequence.CreateXmlNode( parentNode, "TrackGroup" );
            ownerSequence.CreateXmlAttribute( groupNode, "name" ).Value = Name;

            // The foreach cast assumes every sub node is an EventTrackGroup; any other node type
            // throws InvalidCastException.
            foreach (EventTrackGroup trackGroup in SubNodes)
            {
                trackGroup.CreateXmlNode( groupNode );
            }

            return groupNode;
        }

        public void LoadXmlNode( XmlNode node )
        {
            if (node != null)
            {
                // If the element has no name attribute, the indexer returns null and this line
                // throws.
                Name = node.Attributes[ "name" ].Value;

                // Load all my sub groups
                foreach (XmlNode trackGroupNode in node.ChildNodes)
                {
                    // Child elements with any other name are skipped.
                    if ( trackGroupNode.Name == "EventTrackGroup" )
                    {
                        // Each child is created with a placeholder name, an empty ID and a null
                        // actor, with no default track, and then filled in from its own element.
                        EventTrackGroup trackGroup = CreateTrackGroup( "loading...", "", ER64.Null, false, false );
                        trackGroup.LoadXmlNode( trackGroupNode );
                    }
                }
            }
        }

        // Called just before we actually view the tracks in the sequence editor
        public void UpdateTime()
        {
            // Tell my sub trackgroups to update durations
            foreach (EventTrackGroup trackGroup in SubNodes)
            {
                trackGroup.UpdateTime();
            }
        }

        #region Public Properties

        public bool Active
        {
            get { return bActive; }
            set { bActive = value; }
        }
        
        #endregion

        #region Private Data Members

        private bool bActive;
        private EventSequence ownerSequence;

        #endregion
    }
}
