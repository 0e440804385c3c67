/*
 * Declares the delegate signatures used for engine events: resources, scene sync, connection
 * state, selection and picking, property changes, type-in values, crashes and target errors. The
 * four connection-detail delegates are internal, and the rest are public.
 */
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.EngineInterface;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.Trace;
using System.Collections.Generic;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.EntityModel;

//Suppress XML comment warning.
#pragma warning disable 1591

namespace RENNOTIX.ToolsBase.Model.Engine
{
	public delegate void ResourceManagerFinishedLoadingHandler();

	public delegate void ResourcePickHandler(ResourceID id);

	public delegate void SceneSynchronizedCompleteHandler(IEngineController engine);

	public delegate void RequestSceneResetHandler(IEngineController engine);

	/// <summary>
	/// Unlike the scene delegates, this one receives the concrete EngineController rather than
	/// IEngineController.
	/// </summary>
	public delegate void EngineConnectionStateChangedHandler(EngineController engine, EngineConnectionStatus connectionStatus);

	public delegate void EntityCreatedEventHandler(EntityCreatedEventArgs args);

	public delegate void CloneSelectionHandler(bool cloneChildren);

	/// <summary>
	/// The selection arrives as a list of lists of entity references, along with the raw modifier
	/// flags.
	/// </summary>
	public delegate void ObjectPickedEventHandler(List<List<EntityReference>> selection, int modifiers);

	public delegate void OutputPinsSignaledDelegate(uint frameIndex, List<uint> interceptionIDs, List<object> args);

	public delegate void GBufferPickHandler(GBufferSample sample);

	public delegate void EntityPropertyChangedEventHandler(object sender, EntityPropertyChangedEventArgs args);

	public delegate void RelatedPropertyChangesHandler();

	public delegate void StateUpdateDelegate(ScopedER64 entityId, string sValue);

	public delegate void SetTypeInValuesCalledHandler(bool indeterminate, Vector3 values);

	public delegate void SetTypeInOffsetCalledHandler(bool offset);

	public delegate void TryMakeModifiableHandler(List<EntityReference> entityReferences);

	internal delegate void EngineConnectionIncomingHandler(EngineConnectionIncomingEventArgs args);

	internal delegate void ConnectionAttemptCompletedHandler(ConnectionResult result, EngineConnectionException error);

	internal delegate void ConnectionStatusDetailChangedHandler(string detail);

	internal delegate void ConnectionErrorsReportedHandler(IEnumerable<ErrorMessage> errors);

	/// <summary>
	/// TargetEventHandler invokes this with the record it builds from either a target crash event
	/// or a ZBREAK/ZHALT TTY line.
	/// </summary>
	public delegate void EngineCrashedHandler(EngineCrashInfo crashInfo);

	/// <summary>
	/// TargetEventHandler passes a one-element array here when a detected SDK version is not among
	/// the expected ones.
	/// </summary>
	public delegate void TargetErrorsReportedHandler(IEnumerable<ErrorMessage> errors);
}
