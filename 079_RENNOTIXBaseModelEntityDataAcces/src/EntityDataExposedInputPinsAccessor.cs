/*
 * Exposes an entity's exposed input pins as named fields holding PinInfo values. Lookup, addition
 * and removal are delegated to EntityData's own pin methods. This class itself only casts values
 * and checks that a new pin's Name matches the field name.
 */
using System.Collections.Generic;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;

namespace RENNOTIX.Base.Model.EntityDataAccess
{
  public sealed class EntityDataExposedInputPinsAccessor : Singleton<EntityDataExposedInputPinsAccessor>,
    IEntityDataListAccessor
  {
    private EntityDataExposedInputPinsAccessor()
    {
    }

    public string Name
    {
      get { return "(Input pins)"; }
    }

    public IEnumerable<FieldName> GetFields(EntityData entityData)
    {
      foreach (var info in entityData.ExposedInputPins)
      {
        yield return new FieldName(info.Name, info.DisplayName);
      }
    }

    public object GetValue(EntityData entityData, string fieldName)
    {
      var index = entityData.GetExposedInputPinIndex(fieldName);
      // The index from GetExposedInputPinIndex is used directly, so reads and writes address the
      // same list slot.
      return entityData.ExposedInputPins[index];
    }

    public void SetValue(EntityData entityData, string fieldName, object value)
    {
      var index = entityData.GetExposedInputPinIndex(fieldName);
      entityData.ExposedInputPins[index] = (PinInfo)value;
    }

    public void AddField(EntityData entityData, string fieldName, object value)
    {
      var info = (PinInfo)value;
      // The field name must equal the pin's own Name, because later lookups find the pin by that
      // Name.
      G2Debug.Assert(info.Name == fieldName);
      entityData.AddExposedInputPin(info);
    }

    public void RemoveField(EntityData entityData, string fieldName)
    {
      entityData.RemoveExposedInputPin(fieldName);
    }
  }
}
