/*
 * Hosts a stacked timeline ruler, a request marker strip, an event marker strip and an animation
 * track view, keeps their cursor, pan offset and zoom in step, and fills them from captured
 * animation debugger data. Mouse events from all four child controls go to the same handlers: a
 * left press or drag moves the cursor and raises TimeLineEvent, a middle drag pans every control,
 * and the wheel zooms them around the pointer, all only while InPlayMode is true. OnUpdateComplete
 * sets the play range from the capture window, which trims markers and tracks before its left
 * edge, then decodes the accumulated-data blob into markers and track entries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace RENNOTIX.Editor.AnimationDebugger.View
{
    public partial class TimeLineView : UserControl
    {
        /// <summary>
        /// Wheel delta of one notch; e.Delta is divided by it to get a notch count.
        /// </summary>
        private const Int32 WHEEL_DELTA = 120;

        /// <summary>
        /// Set on MouseEnter and cleared on MouseLeave; wheel zoom only runs while it is true.
        /// </summary>
        private bool _mouseEntered;
        /// <summary>
        /// Last pointer X in pixels, as reported by whichever child control raised the event;
        /// updated on every play-mode move so the next move can compute its pixel delta.
        /// </summary>
        private Int32 _mouseDragPosition;
        /// <summary>
        /// Button that started the current drag, or None; only one drag runs at a time, and it ends
        /// on mouse up of that same button or on mouse leave.
        /// </summary>
        private MouseButtons _mouseDragMode;

        /// <summary>
        /// Raised by UpdateCursor with the new cursor time in seconds, after a left press or left
        /// drag.
        /// </summary>
        public event TimeLineViewEventHandler TimeLineEvent;

        public TimeLineView()
        {
            // InitializeComponent subscribes enter, leave, down, move and up; MouseWheel is
            // subscribed below for all four controls so zoom works over any of them.
            InitializeComponent();

            timeLineControl.MouseWheel += timeLineControl_MouseWheel;
            requestMarkerControl.MouseWheel += timeLineControl_MouseWheel;
            eventMarkerControl.MouseWheel += timeLineControl_MouseWheel;
            animTracksControl.MouseWheel += timeLineControl_MouseWheel;

            // Starts with empty marker strips, tracks and timeline markers.
            Clear();
        }

        /// <summary>
        /// Marker keys are compared with PlayRangeLeft, which is in milliseconds, so the keys are
        /// the millisecond timestamps added in OnUpdateComplete. Each loop drops the first marker
        /// while its key is below the edge and stops at the first one that is not, so it clears all
        /// older markers only when keys are ascending: with edge 5000 and keys 3000, 4500, 5200,
        /// two are removed and 5200 stays.
        /// </summary>
        public void ClipEventsAndRequestToRecordingWindow()
        {
            while (requestMarkerControl.Markers.Count > 0 && requestMarkerControl.Markers.Keys[0] < PlayRangeLeft)
            {
                requestMarkerControl.Markers.RemoveAt(0);
                requestMarkerControl.Invalidate();
            }

            while (eventMarkerControl.Markers.Count > 0 && eventMarkerControl.Markers.Keys[0] < PlayRangeLeft)
            {
                eventMarkerControl.Markers.RemoveAt(0);
                eventMarkerControl.Invalidate();
            }
        }

        /// <summary>
        /// Unlike Clear, leaves the anim tracks and the timeline's own markers untouched.
        /// </summary>
        public void ClearEventsAndRequests()
        {
            requestMarkerControl.Markers.Clear();
            eventMarkerControl.Markers.Clear();
            requestMarkerControl.Invalidate();
            eventMarkerControl.Invalidate();
        }

        /// <summary>
        /// Invalidate(true) also repaints the child controls.
        /// </summary>
        public void Clear()
        {
            requestMarkerControl.Markers.Clear();
            eventMarkerControl.Markers.Clear();
            animTracksControl.Clear();
            timeLineControl.ClearMarkers();
            Invalidate(true);
        }

        private void timeLineControl_MouseEnter(Object sender, EventArgs e)
        {
            _mouseEntered = true;
        }

        /// <summary>
        /// Leaving cancels any drag, so releasing the button outside the control does not leave a
        /// drag mode set.
        /// </summary>
        private void timeLineControl_MouseLeave(Object sender, EventArgs e)
        {
            _mouseEntered = false;
            _mouseDragMode = MouseButtons.None;
        }

        /// <summary>
        /// All four children sit at X 0 with the same width, so a pixel X from any of them converts
        /// to seconds with timeLineControl. A left press moves the cursor at once to the clicked
        /// time.
        /// </summary>
        private void timeLineControl_MouseDown(Object sender, MouseEventArgs e)
        {
            if (_inPlayMode && _mouseDragMode == MouseButtons.None)
            {
                _mouseDragMode = e.Button;
                _mouseDragPosition = e.X;
                if (_mouseDragMode == MouseButtons.Left)
                {
                    UpdateCursor(timeLineControl.PixelsToControlSeconds(_mouseDragPosition));
                }
            }
        }

        /// <summary>
        /// Only releasing the button that started the drag ends it.
        /// </summary>
        private void timeLineControl_MouseUp(Object sender, MouseEventArgs e)
        {
            if (_inPlayMode && _mouseDragMode == e.Button)
            {
                _mouseDragMode = MouseButtons.None;
            }
        }

        private void timeLineControl_MouseMove(Object sender, MouseEventArgs e)
        {
            if (_inPlayMode)
            {
                // Positive when the pointer moved left; computed before the stored position is
                // overwritten, even when no drag is active, so the first drag step uses the
                // position from MouseDown.
                Int32 diff = _mouseDragPosition - e.X;
                _mouseDragPosition = e.X;

                if (_mouseDragMode == MouseButtons.Left)
                {
                    UpdateCursor(timeLineControl.PixelsToControlSeconds(_mouseDragPosition));
                }
                else if (_mouseDragMode == MouseButtons.Middle)
                {
                    // Each control converts the same pixel delta with its own
                    // PixelsToControlSeconds before receiving it as TimelineOffset.
                    timeLineControl.TimelineOffset = timeLineControl.PixelsToControlSeconds(diff);
                    requestMarkerControl.TimelineOffset = requestMarkerControl.PixelsToControlSeconds(diff);
                    eventMarkerControl.TimelineOffset = eventMarkerControl.PixelsToControlSeconds(diff);
                    animTracksControl.TimelineOffset = animTracksControl.PixelsToControlSeconds(diff);
                }
            }
        }

        private void timeLineControl_MouseWheel(Object sender, MouseEventArgs e)
        {
            if (_inPlayMode && _mouseEntered)
            {
                // The division is integer: a delta of 240 gives 2 and a factor of 1.1^2 = 1.21,
                // -120 gives 1.1^-1 ≈ 0.909, and any delta under 120 in magnitude gives 0 and a
                // factor of 1.
                Double delta = (Double)(e.Delta / WHEEL_DELTA);
                timeLineControl.Zoom(e.X, Math.Pow(1.1, delta));
                requestMarkerControl.Zoom(e.X, Math.Pow(1.1, delta));
                eventMarkerControl.Zoom(e.X, Math.Pow(1.1, delta));
                animTracksControl.Zoom(e.X, Math.Pow(1.1, delta));
            }
        }
        
        /// <summary>
        /// Sets the cursor with FollowCursor forced off and then restores the previous flag. Unlike
        /// the CursorPosition property, it does not copy TimelineOffset to the other controls. The
        /// event reports the position read back from timeLineControl.
        /// </summary>
        private void UpdateCursor(Double cursorPosition)
        {
            Boolean followCursor = timeLineControl.FollowCursor;
            timeLineControl.FollowCursor = false;

            timeLineControl.CursorPosition = cursorPosition;
            timeLineControl.FollowCursor = followCursor;

            animTracksControl.CursorPosition = cursorPosition;

            if (TimeLineEvent != null)
            {
                TimeLineEvent(this, new TimeLineViewEventArgs { Time = timeLineControl.CursorPosition });
            }

        }

        /// <summary>
        /// Capture window bounds are milliseconds; setting PlayRangeLeft first trims markers and
        /// tracks before the new left edge, then new data is appended.
        /// </summary>
        public void OnUpdateComplete(Model.AnimationDebuggerData updateData, Model.AnimationDebuggerModel model)
        {
            PlayRangeLeft = updateData.CaptureWindowStart;
            PlayRangeRight = updateData.CaptureWindowEnd;

            Model.AnimationGraphData graphData = model.GetAnimationGraphData(updateData);

            if (graphData != null)
            {
                if (!string.IsNullOrEmpty(graphData.ActiveNodesBase64))
                {
                    byte[] buffer = Convert.FromBase64String(graphData.ActiveNodesBase64);
                    using (System.IO.MemoryStream ms = new System.IO.MemoryStream(buffer))
                    {
                        // Each record is a UInt16 node id, a UInt16 count, then that many floats.
                        System.IO.BinaryReader r = new System.IO.BinaryReader(ms);

                        while (ms.Position < ms.Length)
                        {
                            UInt16 nodeId = r.ReadUInt16();
                            UInt16 nodeParams = r.ReadUInt16();

                            Single[] values = new Single[nodeParams];
                            for (UInt16 i = 0; i < nodeParams; i++)
                            {
                                values[i] = r.ReadSingle();
                            }
                        }
                    }
                }
            }

            if (graphData != null)
            {
                if (!string.IsNullOrEmpty(graphData.AccumulatedDataBase64))
                {
                    byte[] buffer = Convert.FromBase64String(graphData.AccumulatedDataBase64);

                    using (System.IO.MemoryStream ms = new System.IO.MemoryStream(buffer))
                    {
                        SortedList<uint, Tools.G2Utility.Pair<string, string>> nodeData = new SortedList<uint, Tools.G2Utility.Pair<string, string>>();
                        System.IO.BinaryReader r = new System.IO.BinaryReader(ms);

                        // Each frame record is a byte 'F', end and start UInt32 timestamps, a byte
                        // section count, then sections of a type byte and a UInt16 length; reading
                        // stops at the first record not starting with 'F'.
                        while (ms.Position < ms.Length)
                        {
                            if (r.ReadByte() != (Byte)'F')
                            {
                                break;
                            }

                            UInt32 timestampEnd = r.ReadUInt32();
                            UInt32 timestampStart = r.ReadUInt32();

                            Int32 counts = r.ReadByte();
                            // Called once per frame with its start time, before that frame's
                            // sections are added.
                            animTracksControl.FreeUnusedTracks(timestampStart);

                            for (Int32 k = 0; k < counts; k++)
                            {
                                Byte dataType = r.ReadByte();
                                Int32 dataLength = r.ReadUInt16();

                                switch ((Char)dataType)
                                {
                                    // Event section: a UInt16 count, then per track a UInt16 event
                                    // id, weight and string-table id.
                                    case 'E':
                                        if (dataLength <= 0)
                                        {
                                            break;
                                        }

                                        string eventNames = "";
                                        int eventTracks = r.ReadUInt16();
                                        for (Int32 j = 0; j < eventTracks; j++)
                                        {
                                            Int32 eventId = r.ReadUInt16();
                                            Int32 intWeight = r.ReadUInt16();
                                            UInt32 stringId = r.ReadUInt16();
                                            string eventString = model.EventTrackStringTable[stringId];
                                            // Maps the 0 to 65535 weight to 0 to 1, for example
                                            // 32768 gives about 0.5; zero-weight tracks are left
                                            // out, and no marker is added if every weight is zero.
                                            Single weight = (Single)intWeight / UInt16.MaxValue;
                                            if (weight > 0)
                                            {
                                                eventNames += string.Format("{0} ({1}, weight={2})\n", eventString, eventId, weight);
                                            }
                                        }

                                        if (eventNames.Length > 0)
                                        {
                                            eventMarkerControl.Markers.AddMarker(timestampStart, timestampEnd - timestampStart, eventNames);
                                        }
                                        break;
                                    // Request section: a UInt16 count of request ids, each
                                    // resolved through the graph's Requests; a marker is added
                                    // even when the count is zero.
                                    case 'R':
                                        if (dataLength <= 0)
                                        {
                                            break;
                                        }

                                        string requestNames = "";
                                        int requestRequests = r.ReadUInt16();
                                        for (Int32 j = 0; j < requestRequests; j++)
                                        {
                                            UInt32 requestId = r.ReadUInt16();
                                            requestNames += string.Format("{0} ({1})\n", model.AnimationGraph.Requests[requestId], requestId);
                                        }
                                        requestMarkerControl.Markers.AddMarker(timestampStart, timestampEnd - timestampStart, requestNames);
                                        break;
                                    // Anim section: per session Int32 node and parent ids, a
                                    // UInt64 resource key, float weight and time fraction, then a
                                    // UInt16 count of event id and string id pairs.
                                    case 'A':
                                        if (dataLength <= 0)
                                        {
                                            break;
                                        }

                                        int sessions = r.ReadUInt16();
                                        for (Int32 j = 0; j < sessions; j++)
                                        {
                                            int nodeId = r.ReadInt32();
                                            int parentId = r.ReadInt32();
                                            UInt64 ollKey = r.ReadUInt64();
                                            Single weight = r.ReadSingle();
                                            Single timeFraction = r.ReadSingle();
                                            UInt16 numEvents = r.ReadUInt16();
                                            List<Tuple<UInt16, string>> events = new List<Tuple<UInt16, string>>();
                                            for (Int32 e = 0; e < numEvents; e++)
                                            {
                                                UInt16 eventId = r.ReadUInt16();
                                                UInt16 eventStringId = r.ReadUInt16();
                                                string eventString = model.EventTrackStringTable[eventStringId];
                                                events.Add(new Tuple<UInt16, string>(eventId, eventString));
                                            }

                                            // A root session (parent -1) uses its node's name;
                                            // otherwise the name is the parent's name followed by
                                            // the node id, for example Parent::{7}.
                                            string nodeName = parentId == -1 ? model.AnimationGraph.Nodes[(uint)nodeId].Name : string.Format("{0}::{{{1}}}", model.AnimationGraph.Nodes[(uint)parentId].Name, nodeId);
                                            animTracksControl.AddAnimNodeData(timestampStart, timestampEnd, parentId, nodeId, nodeName, Tools.G2Utility.RuntimeResourceID.FromULong(ollKey), weight, timeFraction, events);
                                        }
                                        break;
                                    default:
                                        // Unknown section types are skipped by their declared
                                        // length; the known types above read by their own counts
                                        // instead.
                                        r.ReadBytes(dataLength);
                                        break;
                                }
                            }
                        }

                        // Repaints once after the whole buffer is decoded, not per marker or
                        // track.
                        eventMarkerControl.Invalidate();
                        requestMarkerControl.Invalidate();
                        animTracksControl.Invalidate();
                    }
                }
            }
        }
    }
}
