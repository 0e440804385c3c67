/*
 * Exposes one field named "(File)". Its value is the entity's StoredInResource.
 */
using System.Collections.Generic;
using RENNOTIX.Base.Model.EntityDataAccess;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Editor.EntityAccess
{
  public sealed class EntityFileAccessor : Singleton<EntityFileAccessor>, IEntityAccessor
  {
    private EntityFileAccessor()
    {
    }

    public string Name
    {
      get { return "(File)"; }
    }

    public IEnumerable<FieldName> GetFields(Entity entity)
    {
      yield return new FieldName(this.Name);
    }

    public object GetValue(Entity entity, string fieldName)
    {
      // Only the "(File)" field is expected, and the comparison ignores case.
      G2Debug.Assert(fieldName.Equals(this.Name, System.StringComparison.InvariantCultureIgnoreCase));

      return entity.StoredInResource;
    }
  }
}
