using System;

using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.TypeSystem;

namespace RENNOTIX.Base.Model.EntityValidation
{
    internal sealed class EntityTypePackedRule : IEntityValidationRule
    {
        public bool IsValid(EntityData entityData, ITypeAccess typeAccess, IErrorMessageContext context, out IFix fix)
        {
            // This rule never offers a fix.
            fix = null;

            // Object data is a scene object, it's not actually broken.
            bool isScene = entityData is EntitySceneData;

            string errorMessage;
            EntityType type = typeAccess.GetEntityType(entityData.TypeResource, out errorMessage);
            
            // The type failed to resolve, and it's not a scene object.
            if (type == null && !isScene)
            {
                // The resolver's own error text is kept in the message to explain why the type
                // failed.
                string errorString = string.Format("Entity type {0} broken: {1}", entityData.TypeResource, errorMessage);
                context.ReportError(new ErrorMessage(errorString, new EntityOrigin(entityData), Severity.Error));
                return false;
            }

            return true;
        }
    }
}
