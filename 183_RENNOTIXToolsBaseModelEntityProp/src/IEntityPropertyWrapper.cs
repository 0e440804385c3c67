using RENNOTIX.ToolsBase.Model.PropertyGrid;

namespace RENNOTIX.ToolsBase.Model.EntityPropertyGrid
{
    /// <summary>
    /// A property wrapper whose targets are the entities of an <see cref="EntityPropertyWrapperManager"/>.
    /// </summary>
    public interface IEntityPropertyWrapper : IPropertyWrapper
    {
    }
}
