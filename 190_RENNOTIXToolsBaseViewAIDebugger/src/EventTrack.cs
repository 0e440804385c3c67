/*
 * Models one row of an event timeline. The row keeps its items in a list, an optional breakpoint,
 * and an error count. Items are only ever added, through CreateItemAt, which CreateActorItem and
 * XML loading both call. The indent area at the row's left opens the owner sequence's breakpoint
 * dialog to set a breakpoint, or clears it, and then paints its state. UpdateErrorCount recounts
 * the flagged items, which recolors the row and adds an error suffix to its name. The drag, move,
 * loop, resize and delete members of ITrack do nothing, return false or null, or throw.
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
	public class EventTrack : SequenceNodeBase, ITrack
	{
		protected EventSequence            ownerSequence;
		protected EventTrackItem           activeActorItem;
		protected List<EventTrackItem>     actorEventItems = new List<EventTrackItem>();
		protected string                   trackType;
		protected EventTrackGroup          parentTrackGroup;
		protected int                      errorCount;
		protected int						messageCount;
		protected int						messagesPerSecond;
		protected TrackBreakpoint          breakpoint;

		protected bool                     bBreakpointSupported;
		protected bool					   bGenericTrack;

		/// <summary>
		/// Leaves ownerSequence, trackType and the parent group unset; messageCount and
		/// messagesPerSecond keep the int default of zero.
		/// </summary>
		public EventTrack()
			: base(null)
		{
			errorCount = 0;
			breakpoint = null;
			bBreakpointSupported = true;
			bGenericTrack = false;
		}

		/// <summary>
		/// Name and TrackType both start as type, but only Name later gets an error suffix, so
		/// TrackType stays the key that EventTrackGroup uses to find subtracks.
		/// </summary>
		public EventTrack(EventSequence owner, EventTrackGroup inSubTrackParent, string type, bool inGenericTrack)
			: base (inSubTrackParent)
		{
			errorCount = 0;
			messageCount = 0;
			messagesPerSecond = 0;
			Name = type;
 			TrackType = type;
 			ParentTrackGroup = inSubTrackParent;
			ownerSequence = owner;
			breakpoint = null;
			bBreakpointSupported = true;
			bGenericTrack = inGenericTrack;
		}

		/// <summary>
		/// Creates the breakpoint lazily and then copies into that same object on later calls; a
		/// null argument just makes sure a breakpoint exists.
		/// </summary>
		public void AddBreakpoint(TrackBreakpoint inBreakpoint)
		{	
			if(!BreakpointSupported)
				return;

			if(breakpoint == null)
				breakpoint = new TrackBreakpoint();
			
			if(inBreakpoint != null)
				breakpoint.Copy(inBreakpoint);
		}

		public void ClearBreakpoint()
		{
			breakpoint = null;
		}

		public override Color CustomBackColor
		{
			get
			{
				// Relies on errorCount as set by the last UpdateErrorCount call, not on a live
				// scan of the items.
				if(errorCount > 0)
					return  Color.IndianRed;
				return Color.Empty;
			}
		}

		public override bool IsTrackGroup
		{
			get
			{
				return false;
			}
		}

		public string TrackType
		{
			get
			{
				return trackType;
			}
			set
			{
				trackType = value;
			}
		}

		public int MessageCount
		{
			get
			{
				return messageCount;
			}
			set
			{
				messageCount = value;
			}
		}

		public int MessagesPerSecond
		{
			get
			{
				return messagesPerSecond;
			}
			set
			{
				messagesPerSecond = value;
			}
		}

		public bool IndentAreaIsActive
		{
			// Hiding through BreakpointSupported does not clear an existing breakpoint; turning
			// support back on shows it again.
			get { return breakpoint != null && BreakpointSupported; }
			set
			{
				if(!BreakpointSupported) 
					return;
		
				if(value)
				{
					// The dialog comes from the owner sequence, so it is filled with this track's
					// breakpoint, or cleared, and then syncUI pushes that data into its controls.
					BreakpointDialog dlg = ownerSequence.GetBreakpointDialog();
					if(Breakpoint != null)
						dlg.BreakpointData = Breakpoint;
					else
						dlg.BreakpointData.Clear();
					dlg.syncUI();
					
					// On any result other than OK the breakpoint is left as it was, including
					// absent.
					if(dlg.ShowDialog(ownerSequence.Owner) == DialogResult.OK)
					{
						// Ensures a breakpoint object exists before Copy, which matters the first
						// time a breakpoint is set.
						AddBreakpoint(null);
						Breakpoint.Copy(dlg.BreakpointData);
					}
				}
				else
				{
					ClearBreakpoint();
				}
			}
		}

		public void PaintIndentArea(Graphics g, Rectangle r)
		{
			// Centers a square whose side is min(height-4, width-2); for r of 30x20 the side is
			// 16, offset by 7 horizontally and 2 vertically.
			Rectangle r2 = r;
			r2.Width = Math.Min(r.Height-4, r.Width-2);
			r2.Height = Math.Min(r.Height-4, r.Width-2);
			r2.X += r.Width / 2 - r2.Width / 2;
			r2.Y += r.Height / 2 - r2.Height / 2;
			if(IndentAreaIsActive && BreakpointSupported)
			{
				if(breakpoint==null)
					NxPaint.PaintGlassRect(g, r2, 6, false, Color.Gray);
				else
					NxPaint.PaintGlassRect(g, r2, 6, false, breakpoint.Operation == BreakpointOperation.BO_BREAK ? Color.Red : Color.Orange);
			}
			else if (BreakpointSupported)
			{
				// Supported tracks with no breakpoint get a filled and outlined rounded square;
				// unsupported tracks paint nothing.
				NxColor c = new NxColor(175, 220, 220, 220);
		        NxPaint.FillRoundedRect(g, r2, 6, c);
				NxPaint.DrawRoundedRect(g, r2, 6, Color.DarkGray);
			}
		}
		
		/// <summary>
		/// Recounts from zero on each call, so it is safe to repeat after items change their
		/// ErrorItem flag.
		/// </summary>
		public void UpdateErrorCount()
		{
			errorCount = 0;
			
			foreach(EventTrackItem eti in actorEventItems)
			{
				if(eti.ErrorItem)
					errorCount++;
			}

			string name;
			if (errorCount == 1)
			{
				name = Name;
				
				// Strips an earlier " (N error)" or " (N errors)" suffix by cutting at the last "
				// ("; for example "Behavior (2 errors)" with one error left becomes "Behavior (1
				// error)". A match at index 0 is not treated as a suffix.
				if (name.IndexOf("errors)") > 0 || name.IndexOf("error)") > 0)
				{
					name = name.Substring(0, name.LastIndexOf(" ("));
				}
				
				Name = name + " (" + errorCount + " error)";
			}
			else if(errorCount > 0)
			{
				name = Name;
				
				if (name.IndexOf("errors)") > 0 || name.IndexOf("error)") > 0)
				{
					name = name.Substring(0, name.LastIndexOf(" ("));
				}
				
				Name = name + " (" + errorCount + " errors)";
			}	
		}
		
		#region ITrack Members

		/// <summary>
		/// Yields lazily in insertion order; adding items while a caller is enumerating makes the
		/// List enumerator throw.
		/// </summary>
		public IEnumerable<ITrackItem> Items
		{
			get
			{
				foreach(EventTrackItem eti in actorEventItems)
					yield return eti;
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


		/// Creates an item at the given time
		public ITrackItem CreateItemAt(double time)
		{
			// Only Start is set here; the length is left to the item or to
			// EventTrackGroup.UpdateTime, which stretches the active item.
			EventTrackItem newitem = new EventTrackItem(this);
			newitem.Start = time;
			actorEventItems.Add(newitem);
			return newitem;
		}

		public EventTrackItem CreateActorItem(double time, string name)
		{
			// The cast holds because CreateItemAt always builds an EventTrackItem.
			EventTrackItem newitem = (EventTrackItem)CreateItemAt(time);
			newitem.DisplayText = name;
			return newitem;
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

		public XmlNode CreateXmlNode(XmlNode parentNode)
		{
			// The name attribute is the displayed Name, so any error suffix is saved and read back
			// by LoadXmlNode.
			XmlNode node = ownerSequence.CreateXmlNode(parentNode, "EventTrack");
			ownerSequence.CreateXmlAttribute(node, "name").Value = Name;
			ownerSequence.CreateXmlAttribute(node, "tracktype").Value = TrackType;
			
			foreach(EventTrackItem eti in actorEventItems)
			{
				eti.CreateXmlNode(node);
			}
			
			return node;
		}

		/// <summary>
		/// Existing items are not cleared, so loading appends. A missing name or tracktype
		/// attribute throws NullReferenceException. Children with other element names are skipped.
		/// </summary>
		public void LoadXmlNode(XmlNode node)
		{
			if (node != null)
			{
				Name = node.Attributes["name"].Value;
				TrackType = node.Attributes["tracktype"].Value;
				foreach(XmlNode child in node.ChildNodes)
				{
					if(child.Name == "EventTrackItem")
					{
						// The item is created at time 0 and then takes its real values from its
						// own XML node.
						EventTrackItem eti = (EventTrackItem)CreateItemAt(0);
						eti.LoadXmlNode(child);
					}
				}
			}
		}
		
		#endregion

		/// Gets/Sets the active item that is currently shown in the inspector window
		public EventTrackItem ActiveItem
		{
			get
			{
				return activeActorItem;
			}
			set
			{
				activeActorItem = value;
			}
		}

		public EventTrackItem LastItem
		{
			get
			{
				// Returns null for an empty track; otherwise returns the most recently created
				// item.
				if(actorEventItems.Count > 0)
					return actorEventItems[actorEventItems.Count - 1];
				return null;
			}
		}


		public EventTrackGroup ParentTrackGroup
		{
			get { return parentTrackGroup; }
			set { parentTrackGroup = value; }
		}

		public TrackBreakpoint Breakpoint
		{
			get { return breakpoint; }
		}

		public EventSequence OwnerSequence
		{
			get { return ownerSequence; }
		}
	
		public bool BreakpointSupported
		{
			get { return bBreakpointSupported; }
			set { bBreakpointSupported = value; }
		}

		public bool IsGenericTrack
		{
			get { return bGenericTrack; }
			set { bGenericTrack = value; }
		}
	}
}
