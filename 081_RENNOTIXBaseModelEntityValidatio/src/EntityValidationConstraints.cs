/*
 * Names of constraints looked up in parsed property constraint text; the unique-array rule checks
 * the Unique entry.
 */
namespace RENNOTIX.Base.Model.EntityValidation
{
	public static class EntityValidationConstraints
	{
		public const string MIN_VALUE_CONSTRAINT_NAME = "MinValue";
		public const string MAX_VALUE_CONSTRAINT_NAME = "MaxValue";
		public const string UNIQUE_CONSTRAINT_NAME = "Unique";

		public const string RESOURCE_TYPE_CONSTRAINT_NAME = "ResourceType";
	}
}
