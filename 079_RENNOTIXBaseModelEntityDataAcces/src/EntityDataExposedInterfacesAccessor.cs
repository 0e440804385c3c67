/*
 * Gives generic field access to an entity's exposed interfaces. Each key of ExposedInterfaces is a
 * field whose value is an EntityReference that is read, overwritten, added or removed by key.
 */
using System.Collections.Generic;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Base.Model.EntityDataAccess
{
  public sealed class EntityDataExposedInterfacesAccessor : Singleton<EntityDataExposedInterfacesAccessor>,
    IEntityDataListAccessor
  {
    private EntityDataExposedInterfacesAccessor()
    {
    }

    public string Name
    {
      get { return "(Exposed interfaces)"; }
    }

    public IEnumerable<FieldName> GetFields(EntityData entityData)
    {
      foreach (var key in entityData.ExposedInterfaces.Keys)
      {
        yield return new FieldName(key);
      }
    }

    public object GetValue(EntityData entityData, string fieldName)
    {
      return entityData.ExposedInterfaces[fieldName];
    }

    public void SetValue(EntityData entityData, string fieldName, object value)
    {
      // Setting asserts that the key is present, while AddField writes through the indexer and so
      // creates or replaces the entry.
      G2Debug.Assert(entityData.ExposedInterfaces.ContainsKey(fieldName),
        string.Format("Unknown field name {0}", fieldName));
      entityData.ExposedInterfaces[fieldName] = (EntityReference)value;
    }

    public void AddField(EntityData entityData, string fieldName, object value)
    {
      entityData.ExposedInterfaces[fieldName] = (EntityReference)value;
    }

    public void RemoveField(EntityData entityData, string fieldName)
    {
      // A failed Remove means the name was never a field, and the assertion reports it.
      var removed = entityData.ExposedInterfaces.Remove(fieldName);
      G2Debug.Assert(removed, string.Format("Unknown field name {0}", fieldName));
    }
  }
}
