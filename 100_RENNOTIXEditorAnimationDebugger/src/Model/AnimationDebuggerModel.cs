using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.ToolsBase.Model.PluginServices;

namespace RENNOTIX.Editor.AnimationDebugger.Model
{
	/// <summary>
	/// Follows the animation graph of the one selected entity in the running game: fetches its graph
	/// description, polls the captured snapshots, records them for the timeline and keeps the graph's
	/// active nodes up to date. Events may be raised on a worker thread.
	/// </summary>
	public class AnimationDebuggerModel
	{
		public event ModelChangedEventHandler ModelChanged;
		public event StatusChangedEventHandler StatusChanged;
		public event UpdateCompleteEventHandler UpdateComplete;

		private readonly IServiceManager _manager;
		private readonly Recorder _recorder = new Recorder();
		private readonly Dictionary<uint, string> _eventTrackStringTable = new Dictionary<uint, string>();
		private ER64 _entityReference = ER64.Null;
		private string _graphSignature;

		public AnimationDebuggerModel(IServiceManager manager)
		{
			_manager = manager;
		}

		/// <summary>
		/// Graph of the selected entity; null until the game has sent it.
		/// </summary>
		public AnimationGraph AnimationGraph { get; private set; }

		/// <summary>
		/// Event track names by string id, gathered from the snapshots' string tables.
		/// </summary>
		public Dictionary<uint, string> EventTrackStringTable
		{
			get { return _eventTrackStringTable; }
		}

		public void ClearSelection()
		{
			_entityReference = ER64.Null;
			ResetGraph();
		}

		public void UpdateSelection(Entity entity)
		{
			IEngineService engine = _manager.GetServiceInstance<IEngineService>();
			ER64 entityReference = engine.IsConnected ? engine.ActiveEngine.MapEntityReference64(entity.Ref) : ER64.Null;
			if (entityReference == _entityReference)
			{
				return;
			}

			_entityReference = entityReference;
			ResetGraph();
			OnStatusChanged(entityReference.IsNull ? "No engine connected" : "Watching " + entity.Name);
		}

		/// <summary>
		/// Asks the game for the snapshots captured after the given time (ms). UpdateComplete is
		/// raised when they arrive.
		/// </summary>
		public void SyncAnimationDebuggerData(uint latestSyncTime)
		{
			IEngineService engine = _manager.GetServiceInstance<IEngineService>();
			if (_entityReference.IsNull || !engine.IsConnected)
			{
				return;
			}

			ER64 entityReference = _entityReference;
			engine.ActiveEngine.Connection.BeginCallIgnoreErrors("AnimationDebuggerGetData",
				(returnValue, failed) => OnDataReceived(entityReference, returnValue as AnimationDebuggerData, failed),
				entityReference, latestSyncTime);
		}

		/// <summary>
		/// Returns the snapshot of the selected entity in the data, or null.
		/// </summary>
		public AnimationGraphData GetAnimationGraphData(AnimationDebuggerData data)
		{
			if (data == null || data.AnimationGraphs == null)
			{
				return null;
			}
			return data.AnimationGraphs.FirstOrDefault(graph => graph.EntityReference == _entityReference);
		}

		/// <summary>
		/// Shows the graph state recorded at the given time (ms).
		/// </summary>
		public void SetTime(uint time)
		{
			AnimationGraphData graphData = GetAnimationGraphData(_recorder[time]);
			if (AnimationGraph != null && graphData != null)
			{
				AnimationGraph.UpdateNodeStates(graphData);
			}
		}

		private void OnDataReceived(ER64 entityReference, AnimationDebuggerData data, bool failed)
		{
			// A reply for an entity that is no longer selected is dropped.
			if (entityReference != _entityReference)
			{
				return;
			}
			if (failed || data == null)
			{
				OnStatusChanged("Failed to get animation debugger data");
				return;
			}

			ReadEventTrackStringTable(data.EventTrackStringTableBase64);
			_recorder.Add(data);

			AnimationGraphData graphData = GetAnimationGraphData(data);
			// A new signature means the entity runs another graph: its description is fetched
			// first, without blocking the thread that delivered this reply.
			if (graphData != null && (AnimationGraph == null || graphData.SignatureBase64 != _graphSignature))
			{
				IEngineService engine = _manager.GetServiceInstance<IEngineService>();
				engine.ActiveEngine.Connection.BeginCallIgnoreErrors("AnimationDebuggerGetGraph",
					(returnValue, graphFailed) => OnGraphReceived(entityReference, data, graphData, returnValue as string, graphFailed),
					entityReference);
				return;
			}

			CompleteUpdate(data, graphData);
		}

		private void OnGraphReceived(ER64 entityReference, AnimationDebuggerData data, AnimationGraphData graphData, string xml, bool failed)
		{
			if (entityReference != _entityReference)
			{
				return;
			}
			if (failed || string.IsNullOrEmpty(xml))
			{
				OnStatusChanged("Failed to get the animation graph");
			}
			else
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(xml);
				AnimationGraph = AnimationGraph.Create(doc);
				_graphSignature = graphData.SignatureBase64;
				OnStatusChanged(AnimationGraph != null ? "Animation graph loaded" : "Invalid animation graph");
				OnModelChanged();
			}

			CompleteUpdate(data, graphData);
		}

		private void CompleteUpdate(AnimationDebuggerData data, AnimationGraphData graphData)
		{
			if (AnimationGraph != null && graphData != null)
			{
				AnimationGraph.UpdateNodeStates(graphData);
			}

			UpdateCompleteEventHandler handler = UpdateComplete;
			if (handler != null)
			{
				handler(this, new UpdateCompleteEventArgs { AnimationDebuggerData = data });
			}
		}

		/// <summary>
		/// The table is a run of zero-terminated UTF-8 strings; a string's id is its index.
		/// </summary>
		private void ReadEventTrackStringTable(string tableBase64)
		{
			if (string.IsNullOrEmpty(tableBase64))
			{
				return;
			}

			byte[] bytes = Convert.FromBase64String(tableBase64);
			uint id = 0;
			int start = 0;
			for (int i = 0; i < bytes.Length; i++)
			{
				if (bytes[i] == 0)
				{
					_eventTrackStringTable[id++] = Encoding.UTF8.GetString(bytes, start, i - start);
					start = i + 1;
				}
			}
		}

		private void ResetGraph()
		{
			AnimationGraph = null;
			_graphSignature = null;
			_recorder.Clear();
			_eventTrackStringTable.Clear();
			OnModelChanged();
		}

		private void OnModelChanged()
		{
			ModelChangedEventHandler handler = ModelChanged;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		private void OnStatusChanged(string status)
		{
			StatusChangedEventHandler handler = StatusChanged;
			if (handler != null)
			{
				handler(this, new StatusChangedEventArgs { Status = status });
			}
		}
	}
}
