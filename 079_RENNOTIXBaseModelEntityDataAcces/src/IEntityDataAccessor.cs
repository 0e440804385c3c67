/*
 * Base contract for reading an entity: an accessor has a name, lists the field names it exposes
 * for an entity, and returns a field's value by name.
 */
using System.Collections.Generic;

using RENNOTIX.Tools.EntityModel;


namespace RENNOTIX.Base.Model.EntityDataAccess
{
    public interface IEntityDataAccessor
    {
        string Name { get; }

        IEnumerable<FieldName> GetFields(EntityData entityData);

        object GetValue(EntityData entityData, string fieldName);
    }
}
