/*
 * Lets generic editing code read and change an entity's attribute overrides, with one field per
 * key of AttributeOverrides. Values come in as a list of strings, and each string is added under
 * the field's key. Setting a field removes its key and then adds the new list.
 */
using System.Collections.Generic;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Base.Model.EntityDataAccess
{
  public sealed class EntityDataAttributeOverridesAccessor
    : Singleton<EntityDataAttributeOverridesAccessor>,
      IEntityDataListAccessor
  {
    private EntityDataAttributeOverridesAccessor()
    {
    }

    public string Name
    {
      get { return "(Attribute Overrides)"; }
    }

    public IEnumerable<FieldName> GetFields(EntityData entityData)
    {
      foreach (var key in entityData.AttributeOverrides.Keys)
      {
        yield return new FieldName(key);
      }
    }

    public object GetValue(EntityData entityData, string fieldName)
    {
      return entityData.AttributeOverrides[fieldName];
    }

    public void SetValue(EntityData entityData, string fieldName, object value)
    {
      // Set is remove-then-add, so the field must already exist or RemoveField's assertion fires.
      RemoveField(entityData, fieldName);
      AddField(entityData, fieldName, value);
    }

    public void AddField(EntityData entityData, string fieldName, object value)
    {
      // An empty list adds nothing, so after SetValue with an empty list the field is gone.
      var attributesList = (List<string>) value;
      foreach (var attribute in attributesList)
      {
        entityData.AttributeOverrides.Add(fieldName, attribute);
      }
    }

    public void RemoveField(EntityData entityData, string fieldName)
    {
      var removed = entityData.AttributeOverrides.Remove(fieldName);
      G2Debug.Assert(removed, string.Format("Unknown field name {0}", fieldName));
    }
  }
}
