/*
 * Adapts the entity-data extra-data accessor to the editor's Entity. The name is taken from that
 * accessor unchanged, and field listing and value reads are forwarded with the entity's
 * EntityData. The class is internal, unlike the other accessors.
 */
using System.Collections.Generic;
using RENNOTIX.Base.Model.EntityDataAccess;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;

namespace RENNOTIX.Editor.EntityAccess
{
  internal sealed class EntityExtraDataAccessor : Singleton<EntityExtraDataAccessor>, IEntityAccessor
  {
    private EntityExtraDataAccessor()
    {
    }

    public string Name
    {
      get
      {
        return Singleton<EntityDataExtraDataAccessor>.Instance.Name;
      }
    }

    public IEnumerable<FieldName> GetFields(Entity entity)
    {
      return Singleton<EntityDataExtraDataAccessor>.Instance.GetFields(entity.EntityData);
    }

    public object GetValue(Entity entity, string fieldName)
    {
      return Singleton<EntityDataExtraDataAccessor>.Instance.GetValue(entity.EntityData, fieldName);
    }
  }
}
