/*
 * Adapts the entity-data type accessor to the editor's Entity. The name is taken from that
 * accessor unchanged, and field listing and value reads are forwarded with the entity's
 * EntityData.
 */
using System.Collections.Generic;
using RENNOTIX.Base.Model.EntityDataAccess;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Editor.EntityAccess
{
  public sealed class EntityTypeAccessor : Singleton<EntityTypeAccessor>, IEntityAccessor
  {
    private EntityTypeAccessor()
    {
    }

    public string Name
    {
      get
      {
        return Singleton<EntityDataTypeAccessor>.Instance.Name;
      }
    }

    public IEnumerable<FieldName> GetFields(Entity entity)
    {
      return Singleton<EntityDataTypeAccessor>.Instance.GetFields(entity.EntityData);
    }

    public object GetValue(Entity entity, string fieldName)
    {
      return Singleton<EntityDataTypeAccessor>.Instance.GetValue(entity.EntityData, fieldName);
    }
  }
}
