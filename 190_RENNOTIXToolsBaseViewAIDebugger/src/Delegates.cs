/*
 * Delegate signatures for the AI debugger's events. Toggle handlers take a single bool state.
 * Actor-targeted handlers take an ER64 actor handle. A few take string group, track or assert
 * identifiers instead. Only signatures are declared here, so nothing in these types fixes when
 * they are raised.
 */
using RENNOTIX.Tools.Exchange;

namespace RENNOTIX.ToolsBase.View.AIDebugger
{
    public delegate void RequestPauseHandler( );
    public delegate void AIChannelDebugStateChangeHandler( bool bState );
    public delegate void AIGridDebugStateChangeHandler( bool bState );
    public delegate void AIGridShowAllLoadedGridsStateChangeHandler( bool bState );	
	public delegate void AIGridShowRatingDebugStateChangeHandler( bool bState );
	public delegate void AISituationDebugStateChangeHandler( bool bState );
    /// <summary>
    /// Identifies the track by a group ID plus a track ID, both plain strings.
    /// </summary>
    public delegate void ActivateGenericTrackHandler( string groupId, string trackId );
    /// <summary>
    /// Sets an assert by id on a specific actor, with the value to apply.
    /// </summary>
    public delegate void ActorAssertSetHandler( ER64 Actor, string id, bool bValue );
    public delegate void ActorCheckedHandler( ER64 Actor, bool bValue );
    public delegate void DumpAllGoalsHandler( ER64 Actor );
    public delegate void DumpAnimStateHandler( ER64 Actor );
    public delegate void DumpCompactHandler( ER64 Actor );
    public delegate void DumpKnowledgeHandler( ER64 Actor );
    /// <summary>
    /// Unlike the other dump handlers, this one takes no actor.
    /// </summary>
    public delegate void DumpAllSharedHandler();
    public delegate void EvaluateBehaviorTreeHandler( ER64 Actor );
    /// <summary>
    /// Same shape as ActorAssertSetHandler, but keyed by a track type string instead of an actor.
    /// </summary>
    public delegate void GenericAssertSetHandler( string trackType, string id, bool bValue );
    public delegate void GodModeDebugStateChangeHandler( bool bState );
    public delegate void InfAmmoDebugStateChangeHandler( bool bState );
	public delegate void InvisibilityDebugStateChangeHandler( bool bState );
    public delegate void NavMeshDebugStateChangeHandler( bool bState );
    public delegate void SelectActorHandler( ER64 ActorSelected );
    /// <summary>
    /// Signature matches SelectActorHandler, and its parameter carries the same name.
    /// </summary>
    public delegate void SelectEntityHandler( ER64 ActorSelected );
    public delegate void SelectAndZoomActorHandler( ER64 Actor );
    public delegate void RecordingStateChangeHandler( bool bEnabled );
    public delegate void TrackControllerStateChangeHandler( bool bState );
}
