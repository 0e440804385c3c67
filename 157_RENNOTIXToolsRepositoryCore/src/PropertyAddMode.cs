namespace RENNOTIX.Tools.Repository.Core
{
    /// <summary>
    /// Policy for how a property is added when an entry already has a property of that name.
    /// </summary>
    public enum PropertyAddMode
    {
        APPLY_TEMPLATE, ONLY_ADD_NON_EXISTING, OVERWRITE_IF_DIFFERENT_TYPE, OVERWRITE_ALWAYS
    }
}
