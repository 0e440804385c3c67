/*
 * Runs cyclic entity reference detection over a scene. It builds an EntityTemplateUtil from the
 * scene, the entity types it resolves, and an error context that forwards into the caller's
 * message context. No fix is ever offered. The rule fails only when the check itself throws an
 * ApplicationException, which is then reported as an error.
 */
using System;
using System.Collections.Generic;

using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.EntityTemplate;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;

namespace RENNOTIX.Base.Model.EntityValidation
{
    // Subclass of ISceneValidationRule that performs a pass using an EntityTemplateUtil instance.
    // In this case, I'm only using it to find cyclic entity references.
    internal sealed class EntityTemplateUtilValidationRule : ISceneValidationRule
    {
        private static readonly IErrorMessageOrigin cyclicReferenceCheckOrigin = new StringOrigin("Cyclic entity reference check");

        public bool IsValid(EntitySceneData entitySceneData, ResourceID sceneResourceID, ITypeAccess typeAccess, IErrorMessageContext context, out IFix fix)
        {
            fix = null;

            // If there's a runtime exception detected in EntityTemplateUtil.DetectCyclicReference, catch it and log the error
            try
            {
                // Temporarily replace the scene's type resource while the check runs.
                ResourceID typeResource = entitySceneData.TypeResource;
                // The original value was saved just above and is restored in the finally block, so
                // the scene is left as it was whether the check completes or throws.
                entitySceneData.TypeResource = new ResourceID("[modules:/runtime.entity.moduleinfo?ZSpatialEntity.class].entitytype");

                try
                {
                    Dictionary<ResourceID, string> brokenResourceIDs;
                    Dictionary<ResourceID, EntityType> entityTypes = typeAccess.GetEntityTypes(entitySceneData.CollectUsedTypeResources(), out brokenResourceIDs);

                    Set<ResourceID> propertyResolveOrder = new Set<ResourceID>();

                    PropertyInfoHelper propertyInfoHelper = new PropertyInfoHelper(propertyResolveOrder);
                    ErrorMessageContextErrorContext errorContext = new ErrorMessageContextErrorContext(context);

                    // Reaching return true only means the check ran without throwing. Anything
                    // reported through errorContext does not change the result.
                    EntityTemplateUtil entityTemplateUtil = new EntityTemplateUtil(entitySceneData, entityTypes, propertyInfoHelper, errorContext, false);

                    entityTemplateUtil.DetectCyclicReference();
                }
                finally
                {
                    entitySceneData.TypeResource = typeResource;
                }

                return true;
            }
            catch (ApplicationException e)
            {
                // The exception is attached to the message. By this point the inner finally has
                // already restored the scene's type resource.
                context.ReportError(new ErrorMessage(
                    "Check for cyclic entity references could not be completed due to an unexpected error: " + e.Message,
                    EntityTemplateUtilValidationRule.cyclicReferenceCheckOrigin, Severity.Error, e));
                return false;
            }
        }
    }
}
