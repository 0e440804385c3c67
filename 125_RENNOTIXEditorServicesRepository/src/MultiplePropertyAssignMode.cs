namespace RENNOTIX.Editor.Services.Repository
{
    public enum MultiplePropertyAssignMode
    {
        /// <summary>
        /// Zero, so the default gives every property one shared ID.
        /// </summary>
        SAME_VALUE = 0,
        INDIVIDUAL_VALUES = 1
    }
}
