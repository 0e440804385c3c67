namespace RENNOTIX.Tools.Repository.Core
{
    /// <summary>
    /// Policy for how a property is added when an entry already has a property of that name.
    /// </summary>
    public enum PropertyAddMode
    {
        APPLY_TEMPLATE, ONLY_ADD_NON_EXISTING, OVERWRITE_IF_DIFFERENT_TYPE, OVERWRITE_ALWAYS,

        // Names the callers use for the modes above.
        SkipExisting = ONLY_ADD_NON_EXISTING,
        DisallowDuplicates = ONLY_ADD_NON_EXISTING,
        InsertAsDefault = ONLY_ADD_NON_EXISTING,
        ForceOverwriteExisting = OVERWRITE_ALWAYS
    }
}
