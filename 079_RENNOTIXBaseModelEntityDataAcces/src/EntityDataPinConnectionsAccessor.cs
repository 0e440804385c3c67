/*
 * Exposes an entity's pin connections as a list of fields. Each key is built from the connection's
 * source and target entity IDs and pin names. Display names replace the IDs with entity names
 * found in the entity's scene. Get, set and remove find a connection by rebuilding the key for
 * each entry and comparing, so GetFields and the lookup must use the same key format.
 */
using System.Collections.Generic;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Base.Model.EntityDataAccess
{
	public sealed class EntityDataPinConnectionsAccessor
			: Singleton<EntityDataPinConnectionsAccessor>, IEntityDataListAccessor
	{
		public string Name
		{
			get { return "(Pin connections)"; }
		}

		private EntityDataPinConnectionsAccessor()
		{
		}

		public IEnumerable<FieldName> GetFields(EntityData entityData)
		{
			foreach (var pinConnection in entityData.PinConnections)
				yield return new FieldName(
						GetStringKey(pinConnection),
						GetDisplayName(entityData, pinConnection));
		}

		public object GetValue(EntityData entityData, string fieldName)
		{
			int i = GetPinConnectionIndex(entityData, fieldName);
			G2Debug.Assert(i != -1, string.Format("Unknown field name {0}", fieldName));
			return entityData.PinConnections[i];
		}

		/// <summary>
		/// Replaces the connection at the found index. If the new connection has other endpoints or
		/// pins, its key changes, and later calls must use the new key.
		/// </summary>
		public void SetValue(EntityData entityData, string fieldName, object value)
		{
			int i = GetPinConnectionIndex(entityData, fieldName);
			G2Debug.Assert(i != -1, string.Format("Unknown field name {0}", fieldName));
			entityData.PinConnections[i] = (PinConnectionData) value;
		}

		public void AddField(EntityData entityData, string fieldName, object value)
		{
			var pinConnection = (PinConnectionData) value;
			G2Debug.Assert(GetStringKey(pinConnection) == fieldName);
			entityData.PinConnections.Add(pinConnection);
		}

		public void RemoveField(EntityData entityData, string fieldName)
		{
			int index = GetPinConnectionIndex(entityData, fieldName);
			G2Debug.Assert(index != -1, string.Format("Unknown field name {0}", fieldName));
			entityData.PinConnections.RemoveAt(index);
		}

		/// <summary>
		/// For example, a connection from entity A's pin Out to entity B's pin In gives "A.Out
		/// -&gt; B.In", with each ID written through its ToString.
		/// </summary>
		private static string GetStringKey(PinConnectionData pinConnection)
		{
			return
					string.Format(
							"{0}.{1} -> {2}.{3}",
							pinConnection.FromEntity,
							pinConnection.FromPinName,
							pinConnection.ToEntity,
							pinConnection.ToPinName);
		}

		private static string GetDisplayName(EntityData entityData, PinConnectionData pinConnection)
		{
			var sceneData = entityData.Scene;
			return
					string.Format(
							"{0}.{1} -> {2}.{3}",
							GetEntityName(sceneData, pinConnection.FromEntity),
							pinConnection.FromPinName,
							GetEntityName(sceneData, pinConnection.ToEntity),
							pinConnection.ToPinName);
		}

		/// <summary>
		/// Falls back to the ID's text when there is no scene or the scene does not hold that
		/// entity.
		/// </summary>
		private static string GetEntityName(EntitySceneData scene, EntityID entityID)
		{
			if (scene == null)
				return entityID.ToString();

			var entityData = scene.FindEntity(entityID);
			if (entityData == null)
				return entityID.ToString();

			return entityData.Name;
		}

		/// <summary>
		/// Linear scan that returns the first index whose rebuilt key matches, or -1 when none
		/// does. If two connections are identical, only the first one is ever found.
		/// </summary>
		private static int GetPinConnectionIndex(EntityData entityData, string fieldName)
		{
			for (int i = 0; i < entityData.PinConnections.Count; i++)
				if (fieldName == GetStringKey(entityData.PinConnections[i]))
					return i;
			return -1;
		}
	}
}
