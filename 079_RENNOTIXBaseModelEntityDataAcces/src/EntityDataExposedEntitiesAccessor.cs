/*
 * Maps the named exposed-entity slots of an EntityData to generic field access. Each key of
 * ExposedEntities is a field, and its value is an EntityReference that is read or replaced through
 * the indexer.
 */
using System.Collections.Generic;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Base.Model.EntityDataAccess
{
  public sealed class EntityDataExposedEntitiesAccessor : Singleton<EntityDataExposedEntitiesAccessor>,
    IEntityDataListAccessor
  {
    private EntityDataExposedEntitiesAccessor()
    {
    }

    public string Name
    {
      get { return "(Exposed entities)"; }
    }

    public IEnumerable<FieldName> GetFields(EntityData entityData)
    {
      foreach (var key in entityData.ExposedEntities.Keys)
      {
        yield return new FieldName(key);
      }
    }

    public object GetValue(EntityData entityData, string fieldName)
    {
      return entityData.ExposedEntities[fieldName];
    }

    public void SetValue(EntityData entityData, string fieldName, object value)
    {
      // Unlike AddField, setting asserts that the key already exists before overwriting it.
      G2Debug.Assert(entityData.ExposedEntities.ContainsKey(fieldName),
        string.Format("Unknown field name {0}", fieldName));
      entityData.ExposedEntities[fieldName] = (EntityReference)value;
    }

    public void AddField(EntityData entityData, string fieldName, object value)
    {
      // Assigning through the indexer instead of calling Add means that adding a name which
      // already exists replaces its reference.
      entityData.ExposedEntities[fieldName] = (EntityReference)value;
    }

    public void RemoveField(EntityData entityData, string fieldName)
    {
      // Remove reports whether the key was present, and a missing name trips the assertion.
      var removed = entityData.ExposedEntities.Remove(fieldName);
      G2Debug.Assert(removed, string.Format("Unknown field name {0}", fieldName));
    }
  }
}
