/*
 * Chooses whether finding required assignments keeps or overwrites property values already set.
 */
namespace RENNOTIX.Editor.Services.Repository
{
    public enum ExistingValueHandling
    {
        RETAIN_EXISTING_VALUE = 0,
        OVERWRITE_EXISTING_VALUE = 1
    }
}
