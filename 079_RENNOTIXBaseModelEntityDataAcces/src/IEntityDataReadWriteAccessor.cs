/*
 * Adds writing a field's value by name to the read-only accessor contract.
 */
using RENNOTIX.Tools.EntityModel;


namespace RENNOTIX.Base.Model.EntityDataAccess
{
    public interface IEntityDataReadWriteAccessor : IEntityDataAccessor
    {
        void SetValue(EntityData entityData, string fieldName, object value);
    }
}
