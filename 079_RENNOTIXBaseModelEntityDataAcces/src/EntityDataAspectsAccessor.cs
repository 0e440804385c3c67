/*
 * Exposes an entity's aspects as one read-only field whose name equals the accessor name. Reading
 * it builds a display string from the entity's type resource.
 */
using System.Collections.Generic;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Base.Model.EntityDataAccess
{
  public sealed class EntityDataAspectsAccessor : Singleton<EntityDataAspectsAccessor>,
    IEntityDataAccessor
  {
    private EntityDataAspectsAccessor()
    {
    }

    public string Name
    {
      get { return "(Aspects)"; }
    }

    public IEnumerable<FieldName> GetFields(EntityData entityData)
    {
      yield return new FieldName(Name);
    }

    public object GetValue(EntityData entityData, string fieldName)
    {
      // GetFields yields only Name, so any other field name here is a caller error.
      G2Debug.Assert(fieldName == Name);
      return AspectUtil.GetAspectsDisplayString(entityData.TypeResource);
    }
  }
}
