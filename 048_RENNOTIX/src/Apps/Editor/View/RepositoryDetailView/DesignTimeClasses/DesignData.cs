/*
 * Builds one fixed, static set of sample data in the shape the detail view displays: two record
 * groups, each with three shared master properties and three records whose Name, Hint and Tags
 * values match the group's but whose default flags differ.
 */
namespace RENNOTIX.Apps.Editor.View.RepositoryDetailView.DesignTimeClasses
{
    internal class DesignData
    {
        /// <summary>
        /// Created once and shared, so every DesignData instance returns this same object and a
        /// change made through one is seen by all. The braces after each MultipleRecordsViewModel
        /// constructor call its inherited List Add, so each group holds three records.
        /// </summary>
        private static readonly RepositorySelection DATA = new RepositorySelection
        {
            new MultipleRecordsViewModel(new[]
            {
                new Property("Name", "A long Value", isDefaultValue: true),
                new Property("A longer property name", "An even longer Value", isDefaultValue: true),
                new Property("A Really long property name, that is like... long!", "The longest Value yet, so long it will hardly fit", isDefaultValue: true)
            })
            {
                // In the first group the strings grow longer from Name to Hint to Tags. The
                // default flags vary per record; for example, the second record marks only Name as
                // a default value.
                new SingleRecordViewModel
                {
                    Name = new Property("Name", "A long Value", true),
                    Hint = new Property("Hint", "An even longer Value", true),
                    Tags = new Property("Tags", "The longest Value yet, so long it will hardly fit", true)
                },

                new SingleRecordViewModel
                {
                    Name = new Property("Name", "A long Value", true),
                    Hint = new Property("Hint", "An even longer Value", false),
                    Tags = new Property("Tags", "The longest Value yet, so long it will hardly fit", false)
                },

                new SingleRecordViewModel
                {
                    Name = new Property("Name", "A long Value", false),
                    Hint = new Property("Hint", "An even longer Value", true),
                    Tags = new Property("Tags", "The longest Value yet, so long it will hardly fit", true)
                }
            },

            new MultipleRecordsViewModel(new[]
            {
                new Property("Name", "A Value", isDefaultValue: true),
                new Property("Hint", "Another Value", isDefaultValue: false),
                new Property("Tags", "One more Value", isDefaultValue: false)
            })
            {
                // The second group repeats the layout with short values. Every record here gets
                // TemplateType "A Template Type" from its constructor, and the group's
                // TemplateType reads it from the first record.
                new SingleRecordViewModel()
                {
                    Name = new Property("Name", "A Value", true),
                    Hint = new Property("Hint", "Another Value", false),
                    Tags = new Property("Tags", "One more Value", false)
                },

                new SingleRecordViewModel()
                {
                    Name = new Property("Name", "A Value", false),
                    Hint = new Property("Hint", "Another Value", false),
                    Tags = new Property("Tags", "One more Value", true)
                },

                new SingleRecordViewModel()
                {
                    Name = new Property("Name", "A Value", true),
                    Hint = new Property("Hint", "Another Value", false),
                    Tags = new Property("Tags", "One more Value", true)
                },
            }
        };

        public RepositorySelection SelectedRecords => DATA;
    }
}
