namespace RENNOTIX.Apps.Sweet.SweetDLL.Core
{
    /// <summary>
    /// Represents an object that exists inside a Sweet project.
    /// </summary>
    public interface IProjectItem
    {
        /// <summary>
        /// The name of the item.
        /// </summary>
        string Name { get; }
    }
}
