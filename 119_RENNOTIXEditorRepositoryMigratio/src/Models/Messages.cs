/*
 * Holds the text reported when importing the global data brick into the repository fails or finds
 * problems with entities. Constants containing {0} and {1} are format strings that callers fill
 * with string.Format, using an entity path and, where needed, a property name or a duplicate id.
 */
namespace RENNOTIX.Editor.RepositoryMigration.Models
{
    public static class Messages
    {
        const string OPERATION = "Importing global data brick into repository. ";
        /// <summary>
        /// FAILURE repeats OPERATION's text and appends "FAILED: ". The three global-data-brick
        /// messages below are built from it by constant concatenation at compile time.
        /// </summary>
        const string FAILURE = "Importing global data brick into repository. FAILED: ";
        public const string NO_GLOBAL_DATA_BRICK = FAILURE + "No global data brick present. Can't import items and outfits. Load a scene which contains the global data brick.";
        public const string NO_ITEMS_ENTITY = FAILURE + "No items entity found in global data brick.";
        public const string NO_OUTFITS_ENTITY = FAILURE + "No outfits entity found in global data brick.";
        public const string COULD_NOT_SAVE_REPOSITORY = "Repository could not be saved to disk.";
        public const string NO_ITEM_TEMPLATE = "Required item template does not exist in Repository.";
        /// <summary>
        /// Unlike the fixed item and outfit versions beside it, this one takes the template kind as
        /// {0}.
        /// </summary>
        public const string NO_TEMPLATE = "Required {0} template does not exist in Repository.";
        public const string NO_OUTFIT_TEMPLATE = "Required outfit template does not exist in Repository.";
        public const string NO_REPOSITORY_ID = "Entity at path {0} has invalid repository id property.";
        /// <summary>
        /// Expects the entity path as {0} and the repeated id as {1}. CreateFromDuplicateGuid
        /// supplies both, passing the id as a Guid string.
        /// </summary>
        public const string DUPLICATE_REPOSITORY_ID = "Entity at path {0} has a duplicate repository id (m_sId) {1}.";
        public const string DEFERED_ENTITY_NOT_FOUND = "Entity at path {0} has no entity reference set.";
        public const string NO_FIREARM_CONFIG = "Entity at path {0} has no firearm config set.";
        public const string REFERENCED_ENTITY_NOT_FOUND = "Entity at path {0} references an entity which could not be found on property {1}.";
    }
}
