/*
 * Adapts the entity-data aspects accessor to the editor's Entity. The name is taken from that
 * accessor unchanged. Field listing and value reads hand it the entity's EntityData.
 */
using System.Collections.Generic;
using RENNOTIX.Base.Model.EntityDataAccess;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Editor.EntityAccess
{
  public sealed class EntityAspectsAccessor : Singleton<EntityAspectsAccessor>, IEntityAccessor
  {
    private EntityAspectsAccessor()
    {
    }

    public string Name
    {
      get
      {
        return Singleton<EntityDataAspectsAccessor>.Instance.Name;
      }
    }

    public IEnumerable<FieldName> GetFields(Entity entity)
    {
      // Every call delegates, so the fields listed here are exactly those the entity-data accessor
      // reports for the same data.
      return Singleton<EntityDataAspectsAccessor>.Instance.GetFields(entity.EntityData);
    }

    public object GetValue(Entity entity, string fieldName)
    {
      return Singleton<EntityDataAspectsAccessor>.Instance.GetValue(entity.EntityData, fieldName);
    }
  }
}
