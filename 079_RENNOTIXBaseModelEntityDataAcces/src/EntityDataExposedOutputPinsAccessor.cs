/*
 * Exposes an entity's exposed output pins as a list of named fields, each keyed by the pin's Name
 * and shown with its DisplayName. Get and set turn the name into a position with the entity's pin
 * index lookup and read or replace the whole PinInfo held there. Add and remove hand the change to
 * the entity's own pin methods.
 */
using System.Collections.Generic;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;

namespace RENNOTIX.Base.Model.EntityDataAccess
{
	public sealed class EntityDataExposedOutputPinsAccessor
			: Singleton<EntityDataExposedOutputPinsAccessor>, IEntityDataListAccessor
	{
		public string Name
		{
			get { return "(Output pins)"; }
		}

		private EntityDataExposedOutputPinsAccessor()
		{
		}

		public IEnumerable<FieldName> GetFields(EntityData entityData)
		{
			foreach (var pinInfo in entityData.ExposedOutputPins)
			{
				yield return new FieldName(pinInfo.Name, pinInfo.DisplayName);
			}
		}

		public object GetValue(EntityData entityData, string fieldName)
		{
			int i = entityData.GetExposedOutputPinIndex(fieldName);
			return entityData.ExposedOutputPins[i];
		}

		public void SetValue(EntityData entityData, string fieldName, object value)
		{
			int i = entityData.GetExposedOutputPinIndex(fieldName);
			entityData.ExposedOutputPins[i] = (PinInfo) value;
		}

		/// <summary>
		/// The value must be a PinInfo, or the cast throws. The assert checks that the key passed
		/// in matches the pin's own Name, because GetFields later yields the pin under that Name.
		/// </summary>
		public void AddField(EntityData entityData, string fieldName, object value)
		{
			var pin = (PinInfo) value;
			G2Debug.Assert(pin.Name == fieldName);
			entityData.AddExposedOutputPin(pin);
		}

		public void RemoveField(EntityData entityData, string fieldName)
		{
			entityData.RemoveExposedOutputPin(fieldName);
		}
	}
}
