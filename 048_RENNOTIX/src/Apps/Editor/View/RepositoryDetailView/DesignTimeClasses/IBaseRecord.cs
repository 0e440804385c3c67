using RENNOTIX.Tools.Base;

namespace RENNOTIX.Apps.Editor.View.RepositoryDetailView.DesignTimeClasses
{
    /// <summary>
    /// This interface mirrors other derived interfaces for repository data
    /// </summary>
    internal interface IBaseRecord
    {
        /// <summary>
        /// The template that identifies the type of the record
        /// </summary>
        string TemplateType { get; set; }
    }
}
