/*
 * Extends read-write access with adding and removing named fields, for accessors whose set of
 * fields varies per entity.
 */
using RENNOTIX.Tools.EntityModel;


namespace RENNOTIX.Base.Model.EntityDataAccess
{
    public interface IEntityDataListAccessor : IEntityDataReadWriteAccessor
    {
        void AddField(EntityData entityData, string fieldName, object value);

        void RemoveField(EntityData entityData, string fieldName);
    }
}
