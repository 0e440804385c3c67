/*
 * Opens curve editing for a named property on one entity or on several at once, or color
 * correction for one entity.
 */
using System.Collections.Generic;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Tools.Editor.Model;

namespace RENNOTIX.Editor.Services
{
    public interface ICurveEditorService : IPlugin
    {
        void EditCurve(Entity entity, string propertyName);
        void EditCurve(IEnumerable<Entity> entities, string propertyName);
        void EditColorCorrection(Entity entity);
    }
}
