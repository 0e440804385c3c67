/*
 * Reads and rewrites a state controller's "m_States" property, a list of EntityReference that
 * points to state entities by ID. Lookups turn those IDs into entities through Scene.FindEntity.
 * Edits change the list and then write it back with SetPropertyValue. MoveStateToController is
 * built from RemoveStateFromController followed by AddStateToController.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.EntityModel;


namespace RENNOTIX.Editor.Addons.EntitySmartView
{
	public class StateEntitiesHelper
	{
		/// <summary>
		/// Null entries are skipped, so the result can be shorter than the input.
		/// </summary>
		public static IList<string> GetEntityNames(IEnumerable<Entity> entities)
		{
			IList<string> entityNames = new List<string>();
			foreach (Entity entity in entities)
			{
				if (entity != null)
				{
					entityNames.Add(entity.Name);
				}
			}
			return entityNames;
		}

		public static IEnumerable<Entity> FindStateControllersInScene(Scene scene)
		{
			// Where is deferred, so the scene is searched again on each enumeration.
			return scene.AllEntitiesRecursive.Where(en => en.SupportsType("ZStateControllerEntity"));
		}

		public static Entity FindState(Scene scene, Entity stateController, string stateName)
		{
			// Assumes m_States is non-null; a reference whose state entity is no longer in the
			// scene is skipped.
			List<EntityReference> states = (List<EntityReference>)stateController.EntityData.GetPropertyValue("m_States");
			foreach (EntityReference stateReference in states)
			{
				Entity state = scene.FindEntity(stateReference.entityID);
				// Names are compared with string.Equals, which is case-sensitive and ordinal.
				if (state != null && state.Name.Equals(stateName))
				{
					return state;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the first controller whose list holds the state's ID, or null when none does.
		/// </summary>
		public static Entity FindStateControllerForState(IEnumerable<Entity> stateControllers, Entity stateEntity)
		{
			if (stateEntity == null)
			{
				return null;
			}
			foreach (Entity stateController in stateControllers)
			{
				List<EntityReference> states = (List<EntityReference>)stateController.EntityData.GetPropertyValue("m_States");
				if (states != null)
				{
					foreach (EntityReference stateReference in states)
					{
						if (stateEntity.ID == stateReference.entityID)
						{
							return stateController;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the first controller with exactly this name, or null.
		/// </summary>
		public static Entity FindStateController(IEnumerable<Entity> stateControllers, string name)
		{
			foreach (Entity stateController in stateControllers)
			{
				if (stateController.Name.Equals(name))
				{
					return stateController;
				}
			}
			return null;
		}

		/// <summary>
		/// Passes the stored list through unchanged, so callers must handle null.
		/// </summary>
		public static IEnumerable<EntityReference> GetStateReferences(Entity stateController)
		{
			List<EntityReference> states = (List<EntityReference>)stateController.EntityData.GetPropertyValue("m_States");
			return states;
		}

		public static IEnumerable<Entity> GetStateEntities(Scene scene, Entity stateController)
		{
			List<EntityReference> states = (List<EntityReference>)stateController.EntityData.GetPropertyValue("m_States");
			List<Entity> stateEntities = new List<Entity>();
			// Adds exactly one entry per reference, in order, whatever FindEntity returns for it.
			foreach (EntityReference stateReference in states)
			{
				stateEntities.Add(scene.FindEntity(stateReference.entityID));
			}
			return stateEntities;
		}

		public static Entity GetFirstState(Scene scene, Entity stateController)
		{
			IEnumerable<EntityReference> states = GetStateReferences(stateController);
			if (states != null)
			{
				// References whose state entity is no longer in the scene are skipped. When none is
				// left, First throws; the exception is swallowed and the method returns null.
				try
				{
					return states.Select(reference => scene.FindEntity(reference.entityID)).First(state => state != null);
				}
				catch
				{
				}
			}
			return null;
		}

		public static void RemoveStateFromController(Entity stateController, Entity state)
		{
			List<EntityReference> states = (List<EntityReference>)stateController.EntityData.GetPropertyValue("m_States");
			if (states != null)
			{
				foreach (EntityReference stateReference in states)
				{
					if (stateReference.entityID == state.ID)
					{
						states.Remove(stateReference);
						// Leaving the loop right after Remove avoids enumerating a list that has
						// just been modified, which would throw. Only the first matching reference
						// is removed.
						break;
					}
				}
				stateController.EntityData.SetPropertyValue("m_States", states);
			}
		}

		public static void AddStateToController(Entity stateController, Entity state)
		{
			List<EntityReference> states = (List<EntityReference>)stateController.EntityData.GetPropertyValue("m_States");
			if (states == null)
			{
				// A controller with no list gets a new one, which is stored back below.
				states = new List<EntityReference>();
			}
			// There is no duplicate check, so adding a state that is already listed gives it a
			// second reference.
			states.Add(new EntityReference(state.ID));
			stateController.EntityData.SetPropertyValue("m_States", states);
		}

		public static void MoveStateToController(Entity state, Entity currentController, Entity newController)
		{
			// Either controller may be null, which lets this method only remove a state or only
			// add one.
			if (currentController == newController)
			{
				return;
			}
			if (currentController != null)
			{
				RemoveStateFromController(currentController, state);
			}
			if (newController != null)
			{
				AddStateToController(newController, state);
			}
		}
	}
}
