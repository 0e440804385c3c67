/*
 * Declares the scene-modification calls made on the engine, including commits of typed batches of
 * entity, connection, exposure, pin-forward and subset edits, followed by calls that parent,
 * initialize, delete, flag and signal entities. Almost every call names its target by a scope path
 * of ulong values. The sequencer and datalog calls instead take a single entity ID or reference.
 */
using System.Collections.Generic;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.ToolsBase.Model.EngineInterface.BatchCalls;

namespace RENNOTIX.ToolsBase.Model.EngineInterface
{
	public interface IEngineSceneControllerList
	{
		#region Modification
		/// <summary>
		/// There is one overload for each batch type, so the compiler chooses the commit path from
		/// the batch's static type.
		/// </summary>
		void CommitBatch(CreateEntityBatch batch);
		void CommitBatch(SetEntityPropertyBatch batch);
		/// <summary>
		/// Only the connection-creation and interception commits also take an intercept flag.
		/// </summary>
		void CommitBatch(CreateConnectionBatch batch, bool intercept);
		void CommitBatch(SetConnectionInterceptedBatch batch, bool intercept);
		void CommitBatch(RemoveConnectionBatch batch);
		void CommitBatch(AddExposedEntityBatch batch);
		void CommitBatch(AddExposedInterfaceBatch batch);
		void CommitBatch(AddPropertyAliasBatch batch);
		void CommitBatch(AddInputPinForwardBatch batch);
		void CommitBatch(AddOutputPinForwardBatch batch);
		void CommitBatch(RemoveOutputPinForwardBatch batch);
		void CommitBatch(AddToEntitySubsetBatch batch);
		void CommitBatch(SetEntitySubsetFlagsBatch batch);
		void SetEntityParents(List<ulong> scopePath, ICollection<EntityID> entities, ICollection<EntityID> parents);
		void ClearEntityParents(List<ulong> scopePath, ICollection<EntityID> entities);
		/// <summary>
		/// Takes only a scope path, so it applies to a whole scope rather than to listed entities,
		/// and its unlock counterpart does the same.
		/// </summary>
		void LockEntityInitialization(List<ulong> scopePath);
		void UnlockEntityInitialization(List<ulong> scopePath);
		/// <summary>
		/// Initialization and post-init activation are separate calls, so they can happen in
		/// different steps.
		/// </summary>
		void InitEntities(List<ulong> scopePath, ICollection<EntityID> ids);
		void PostInitAndActivateEntity(List<ulong> scopePath, ICollection<EntityID> ids);
		void DeleteEntities(List<ulong> scopePath, IEnumerable<EntityID> entities);
		void SetEntityDebugName(List<ulong> scopePath, EntityID entity, string newName);
		/// <summary>
		/// The entities and their hidden states arrive as two separate sequences rather than as
		/// pairs.
		/// </summary>
		void SetEditorHidden(List<ulong> scopePath, IEnumerable<EntityID> entities, IEnumerable<bool> hiddenState);
		void SetEntityReadOnlyFlag(List<ulong> scopePath, EntityID entity, bool val);
		void RemoveEntityReadOnlyFlag(List<ulong> scopePath, EntityID entity);
		/// <summary>
		/// Each pin-signal call has an overload that carries an extra data object.
		/// </summary>
		void SignalInputPin(List<ulong> scopePath, string pinName, EntityID s);
		void SignalInputPin(List<ulong> scopePath, string pinName, EntityID s, object data);
		void SignalOutputPin(List<ulong> scopePath, string pinName, EntityID s);
		void SignalOutputPin(List<ulong> scopePath, string pinName, EntityID s, object data);
		void ExpandScope(List<ulong> scopePath);
		void CloseScope(List<ulong> scopePath);
		#endregion
		//Sequencer
		void SequenceEnablePreview(EntityID sequenceEntity, bool enable);
		void SequenceSetPreviewTime(EntityID sequenceEntity, GameTime newTime, bool dueToLoop);
		//Datalog
		void SetProgressUnlock(EntityReference s, bool bOnlineOverride, bool bUnlocked);
	}
}
