/*
 * Holds one capture's settings and data: output file name, recording flag, starting process state,
 * start and cycle markers, and the number of intervals still to capture.
 */
namespace memorytracker {
    using System;
    using System.Collections.Generic;
    using RENNOTIX.Tools.G2Utility;
    using RENNOTIX.Tools.Base;
    
    
    [Serializable]
    public sealed class CaptureSession {
        
        public string outputFilename;
        
        public bool recording;
        
        public ProcessState initialState;
        
        public Marker startMarker = Marker.Begin_FrameUpdate;
        
        public Marker cycleMarker = Marker.End_FrameUpdate;
        
        public uint intervalsLeftToCapture = 1;
        
        /// <summary>
        /// Allocation and deallocation events in capture order, read by PerThreadPerFrameAnalyzer.
        /// </summary>
        public readonly LinkedList<object> recordedEvents = new LinkedList<object>();
        
        public CaptureSession(string filename) {
            this.outputFilename = filename;
        }
    }
}
