using System;
using System.Collections.Generic;
using System.Linq.Expressions;

using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;

namespace RENNOTIX.Base.Model.EntityValidation
{
    /// <summary>
    /// Subclass of <see cref="IEntityValidationRule"/> that helps convert non-localized wavebank references to localized equivalents.
    /// </summary>
    internal sealed class LocalizedWavebankRule : IEntityValidationRule
    {
        public bool IsValid(EntityData entityData, ITypeAccess typeAccess, IErrorMessageContext context, out IFix fix)
        {
            fix = null;

            // This tool was created as a fast way to convert wavebank resources to their localized counterpart
            string error;
            EntityType entityType = typeAccess.GetEntityType(entityData.TypeResource, out error);
            // An unresolved type is not reported here. EntityTypePackedRule handles that case.
            if (entityType == null)
            {
                return true;
            }

            List<LocalizedWavebankFix.Issue> issues = new List<LocalizedWavebankFix.Issue>();
            bool isValid = true;

            // This value is shared across loop iterations and passed by ref. TryGetPropertyValue
            // overwrites it for each property.
            object value = null;
            foreach (PropertyInfo propertyInfo in entityType.PropertyInfos)
            {
                // Only properties whose declared type deserializes to ResourceID are checked.
                // Others are skipped before their value is read.
                if (PropertyValueUtil.GetDeserializedType(propertyInfo.DataTypeID, typeAccess.GetDynamicType) != typeof(ResourceID))
                {
                    // Not interested in anything that isn't a ResourceID
                    continue;
                }

                if (!entityData.TryGetPropertyValue(propertyInfo.Name, out value))
                {
                    // Prop doesn't exist
                    continue;
                }

                // A value that does not deserialize to a ResourceID gives null and is skipped
                // without an error.
                ResourceID propertyValue = PropertyValueUtil.Deserialize(value, propertyInfo.DataTypeID, typeAccess.GetDynamicType) as ResourceID;
                if (propertyValue == null)
                {
                    // Not a valid ResourceID
                    continue;
                }

                string resourceIDString = propertyValue.ToString();
                // Both conditions must hold. The extension must be exactly "wavebank", and the
                // path must be under the Dialogue root. ".localized-wavebank" values do not match.
                if (propertyValue.Extension == "wavebank" &&
                    resourceIDString.StartsWith("[assembly:/Sound/Localization/Dialogue/"))
                {
                    // Resolved an issue. ResourceID is a wavebank, and references a Non-Localized Dialogue directory.
                    isValid = false;
                    issues.Add(new LocalizedWavebankFix.Issue() {
                        ResourceID = propertyValue,
                        PropertyInfo = propertyInfo,
                        EntityData = entityData
                    });

                    EntityPropertyOrigin origin = new EntityPropertyOrigin(entityData, propertyInfo.Name);
                    context.ReportError(Severity.Error, origin, "Non-localized wavebank resource referenced: {0}", propertyValue);
                }
            }

            if (!isValid)
            {
                fix = new LocalizedWavebankFix(issues);
            }

            // False if any property on this entity was reported. Each offending property gets its
            // own error.
            return isValid;
        }
    }
}
