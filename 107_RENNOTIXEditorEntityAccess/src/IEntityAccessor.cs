/*
 * Contract for one named group of entity fields: list an entity's field names, and read one
 * field's value.
 */
using System.Collections.Generic;
using RENNOTIX.Base.Model.EntityDataAccess;
using RENNOTIX.Tools.Editor.Model;

namespace RENNOTIX.Editor.EntityAccess
{
  public interface IEntityAccessor
  {
    string Name { get; }
    IEnumerable<FieldName> GetFields(Entity entity);
    object GetValue(Entity entity, string fieldName);
  }
}
