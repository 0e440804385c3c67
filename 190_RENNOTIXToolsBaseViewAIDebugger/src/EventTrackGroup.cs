/*
 * Represents one actor's header row, which owns EventTrack subnodes keyed by TrackType and holds
 * no items of its own. Subtracks come either from the constructor's optional "Behavior" track or
 * from AddSubTrack, which reuses a track of the same type and otherwise makes a track that is
 * generic when Actor is null. The indent area acts as a checkbox that reports the actor's checked
 * state to the owner sequence's Owner. Serialization writes the group's name, its selection flag
 * and each subtrack. Loading builds a placeholder track per child and lets that track rename
 * itself from the XML.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using RENNOTIX.Tools.SequenceEditorControl;
using RENNOTIX.Tools.Exchange;
using TelmeVex;

namespace RENNOTIX.ToolsBase.View.AIDebugger
{
	public class EventTrackGroup : SequenceNodeBase, ITrack
	{
		public EventSequence ownerSequence;
		public String groupID;
		public ER64 actor;
		public string id;

		private bool bSelected;
		private bool bSupportSelection;

		/// <summary>
		/// The auto-created "Behavior" track is never generic and is inserted before Actor is
		/// assigned.
		/// </summary>
		public EventTrackGroup(EventSequence owner, ISequenceNode inParent, bool bAutoCreateSubTrack)
			: base(inParent)
		{
			ownerSequence = owner;
			
			if(bAutoCreateSubTrack)
			{
				InsertNode(new EventTrack(ownerSequence, this, "Behavior", false), null);
			}

			bSelected = false;
			bSupportSelection = true;
		}

		public override Color CustomBackColor
		{
			get
			{
				return NxColors.HSL(160,20,100);
			}
		}
		
		public override Color CustomForeColor
		{
			get
			{
				return NxColors.HSL(140,50,220);
			}
		}

		#region ITrack Members

		public IEnumerable<ITrackItem> Items
		{
			get
			{
				yield break;
			}
		}

		public virtual string GapText
		{
			get
			{
				return null;
			}
		}

		public virtual string EndText
		{
			get
			{
				return null;
			}
		}


		public ITrackItem CreateItemAt(double time)
		{
			return null;
		}


		public TrackItemCreateInfo CreateItemInfoFromDrag(DragEventArgs e)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// Whether item created by CreateItemFromDrag() can be dragged at the given time on the timeline.
		public bool CanDragObjectTo(TrackItemCreateInfo info, DragEventArgs e, double time)
		{
			return false;
		}

		public ITrackItem DropObject(TrackItemCreateInfo info, DragEventArgs e)
		{
			return null;
		}

		public void DeleteItem(ITrackItem item)
		{
		}

		/// Whether an item can be moved to the given time. Return false for unmovable track items
		public bool CanMoveItemTo(ITrackItem item, double time)
		{
			return false;
		}

		public void MoveItemTo(ITrackItem item, double time)
		{
		}
		
		/// Whether an item should be looped
		public bool CanLoopItem(ITrackItem item, int newloopvalue)
		{
			return false;
		}

		public void LoopItem(ITrackItem item, int loop)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public void ResizeItem(ITrackItem item, double length, ItemResizeMode option)
		{   
		}

		public bool CanZoomEditor(Type trackitemeditortype)
		{
			return false;
		}

		
		public bool CanFitNewItem(double startTime, double endTime)
		{
			return true;
		}
		#endregion

		public bool IndentAreaIsActive
		{
			get { return bSelected; }
			set 
			{ 
				// When selection is unsupported, the checked state is left unchanged and nobody is
				// notified; otherwise ownerSequence and its Owner must exist.
				if(SupportSelection)
				{
					bSelected = value;
					ownerSequence.Owner.SetActorChecked(Actor, bSelected);
				}
			}
		}

		public void PaintIndentArea(Graphics g, Rectangle r)
		{
			if(!SupportSelection)
				return;

			Rectangle r2 = r;
			// The square side is min(height, width)-4; a 30x20 rect gives a 16-pixel box centered
			// in it.
			r2.Width = Math.Min(r.Height, r.Width)-4;
			r2.Height = Math.Min(r.Height, r.Width)-4;
			r2.X += r.Width / 2 - r2.Width / 2;
			r2.Y += r.Height / 2 - r2.Height / 2;

			NxPaint.FillRect(g, r, Color.Gray);
	        NxPaint.FillRect(g, r2, Color.White);
			NxPaint.Draw3DRect(g, r2, Color.Black, Color.White);
			if(bSelected)
			{
				// The cross is 4 pixels smaller than the box and centered on it.
				int d = r2.Width - 4;
				Point p = new Point(r2.X + r2.Width/2 - d/2, r2.Y + r2.Height/2 - d/2);
				NxPaint.DrawCross(g, Color.Black, p, d, 2);
			}                          
		}
		
		public EventTrack GetSubTrack(string trackType)
		{
			// Every subnode is cast to EventTrack, so a subnode of any other type throws
			// InvalidCastException; returns the first match or null.
			foreach(EventTrack et in SubNodes)
			{
				if(et.TrackType == trackType)
					return et;
			}
			return null;
		}

		public EventTrack AddSubTrack(string trackType)
		{
			foreach(EventTrack et in SubNodes)
			{
				if(et.TrackType == trackType)
					return et;
			}
			// The generic flag comes from Actor.IsNull at the time of creation, so Actor should be
			// set before subtracks are added.
			EventTrack track = new EventTrack(ownerSequence, this, trackType, Actor.IsNull);
			InsertNode(track, null);
			return track;
		}

		public void MoveTrackToTop(string trackType)
		{
			EventTrack currTrack = null;
			// Without a break the last matching track wins; no match passes null, which the
			// overload ignores.
			foreach(EventTrack et in SubNodes)
			{
				if(et.TrackType == trackType)
					currTrack = et;
			}
			MoveTrackToTop(currTrack);
		}

		public void MoveTrackToTop(EventTrack currTrack)
		{
			// Does nothing for null or for a track that is already first.
			if(currTrack != null && currTrack != FirstSubNode)
				InsertNode(currTrack, FirstSubNode);
		}

		public void UpdateTime()
		{
			foreach(EventTrack et in SubNodes)
			{
				if(et.ActiveItem != null)
					et.ActiveItem.Length = ownerSequence.PlayLength - et.ActiveItem.Start;
			}
		}

		public ER64 Actor
		{
			get { return actor; }
			set { actor = value; }
		}

		public override	string ID
		{
			get { return id; }
			set { id = value; }
		}

		public String GroupID
		{
			get { return groupID; }
			set { groupID = value; }
		}

		public bool SupportSelection
		{
			get { return bSupportSelection; }
			set
			{
				bSupportSelection = value;
			}
		}

		public XmlNode CreateXmlNode(XmlNode parentNode)
		{
			XmlNode node = ownerSequence.CreateXmlNode(parentNode, "EventTrackGroup");
			ownerSequence.CreateXmlAttribute(node, "name").Value = Name;
			// Stored as "1" or "0"; LoadXmlNode treats any value except "0" as selectable.
			ownerSequence.CreateXmlAttribute(node, "canselect").Value = SupportSelection ? "1" : "0";

			foreach(EventTrack et in SubNodes)
				et.CreateXmlNode(node);

			return node;
		}

		public void LoadXmlNode(XmlNode node)
		{
			if (node != null)
			{
				Name = node.Attributes["name"].Value;
				SupportSelection = node.Attributes["canselect"].Value != "0";

				foreach(XmlNode child in node.ChildNodes)
				{
					// Every child becomes a new track, whatever its element name, because the
					// previous placeholder has already been renamed to its saved tracktype by the
					// time the next child is read.
					EventTrack currTrack = AddSubTrack("loading...");
					currTrack.LoadXmlNode(child);
				}
			}
		}
	
	}
}
