/*
 * Warns about repeated items in array properties whose constraint text contains Unique. For each
 * such property it deserializes the stored value into a list and remembers the first index of
 * every item, comparing items with the library's comparer for deserialized values. Only the first
 * duplicate in each property is reported, and the rule never offers a fix.
 */
using System.Collections;
using System.Collections.Generic;
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Tools.EntityModel;

namespace RENNOTIX.Base.Model.EntityValidation
{
	/// <summary>
	/// Reports duplicated array items
	/// </summary>
	internal sealed class UniqueArrayPropertyRule : IEntityValidationRule
	{
		public bool IsValid(EntityData entityData, ITypeAccess typeAccess, IErrorMessageContext context, out IFix fix)
		{
			fix = null;

			string errorMessage;
			EntityType entityType = typeAccess.GetEntityType(entityData.TypeResource, out errorMessage);
			// An unloadable type counts as valid here, so this rule adds no report of its own.
			if (entityType == null)
			{
				return true;
			}

			bool ok = true;

			foreach (PropertyInfo pi in entityType.PropertyInfos)
			{
				string constraintText = pi.ConstraintText;
				if (constraintText.IsNullOrEmpty())
					continue;

				MultiMap<string, string> constraints = ConstraintTextParser.Parse(constraintText);
				if (!constraints.ContainsKey(EntityValidationConstraints.UNIQUE_CONSTRAINT_NAME))
					continue;

				object propertyValue;
				if (!entityData.TryGetPropertyValue(pi.Name, out propertyValue))
					continue;

				var list = PropertyValueUtil.Deserialize(propertyValue, pi.DataTypeID, typeAccess.GetDynamicType) as IList;
				if (list == null)
					continue;

				var seen = new Dictionary<object, int>(PropertyValueUtil.DeserializedPropertyValueEqualityComparer);

				for (int i = 0; i < list.Count; i++)
				{
					object item = list[i];

					int firstIndex;
					if (seen.TryGetValue(item, out firstIndex))
					{
						string friendlyStr = PropertyValueFormatting.ToFriendlyString(item, entityData.Scene);

						var origin = new EntityPropertyOrigin(entityData, pi.Name);
						// With the items [a, b, a, b], this reports indices 0 and 2 and then stops
						// scanning the property.
						context.ReportError(Severity.Warning, origin, "Duplicate value at index {0} and {1}: {2}", firstIndex, i, friendlyStr);

						ok = false;
						break;
					}
					else
					{
						seen.Add(item, i);
					}
				}
			}

			return ok;
		}
	}
}
