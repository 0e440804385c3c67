/*
 * Reads named constraint strings from a property wrapper through
 * PropertyWrapperUtil.TryGetParsedConstraintText and turns them into typed settings. A constraint
 * that is missing or cannot be parsed falls back to a default rather than failing. The public name
 * constants are the keys callers pass to these lookups.
 */
using RENNOTIX.Base.Model.EntityValidation;

namespace RENNOTIX.ToolsBase.Model.PropertyGrid
{
    /// <summary>
    /// Contains helper methods for getting property constraints.
    /// </summary>
    public static class PropertyGridConstraints
    {
        public const string STEP_CONSTRAINT_NAME = "Step";
        public const string TICK_COUNT_CONSTRAINT_NAME = "Ticks";
        public const string EDIT_AS_DEGREE_CONSTRAINT_NAME = "EditAsDegree";
        public const string INDEX_TYPE_NAME_OR_ID_CONSTRAINT_NAME = "IndexType";
        public const string ADD_RESOURCE_ID_PARAMETER_CONSTRAINT_NAME = "AddResourceIDParameter";

        public static int GetDecimalPlacesConstraint(IPropertyWrapper target)
        {
            string text;
            int result;
            // The result is 2 when the DecimalPlaces constraint is absent, is not an integer, or
            // lies outside 0 to 20. For example, "25" gives 2, "-1" gives 2 and "4" gives 4.
            if (!target.TryGetParsedConstraintText(DECIMAL_PLACES_CONSTRAINT_NAME, out text) ||
                !int.TryParse(text, out result) ||
                result < 0 || result > MAX_DECIMAL_PLACE_COUNT)
            {
                result = DEFAULT_DECIMAL_PLACE_COUNT;
            }

            return result;
        }

        public static decimal GetDecimalConstraint(IPropertyWrapper target, string name, decimal defaultValue)
        {
            string text;
            decimal result;
            // decimal.TryParse here uses the current culture's number format, and a missing or
            // unparsable constraint returns the caller's defaultValue.
            if (!target.TryGetParsedConstraintText(name, out text) ||
                !decimal.TryParse(text, out result))
            {
                result = defaultValue;
            }

            return result;
        }

        private const int DEFAULT_DECIMAL_PLACE_COUNT = 2;
        private const int MAX_DECIMAL_PLACE_COUNT = 20;
        private const string DECIMAL_PLACES_CONSTRAINT_NAME = "DecimalPlaces";

        public static ResourceIDTypeConstraints GetResourceIDTypeConstraints(IPropertyWrapper target)
        {
            string resourceTypeText;
            if (!target.TryGetParsedConstraintText("ResourceType", out resourceTypeText))
            {
                // Without a ResourceType constraint, ResourceIDTypeConstraints.Empty is returned
                // and Parse is not called.
                return ResourceIDTypeConstraints.Empty;
            }

            return ResourceIDTypeConstraints.Parse(resourceTypeText);
        }
    }
}
