/*
 * Callback signature receiving the entities whose wrapped property value changed.
 */
using System.Collections.Generic;
using RENNOTIX.Tools.Editor.Model;

namespace RENNOTIX.ToolsBase.Model.PropertyGrid
{
    public delegate void ValueChangedHandler(IEnumerable<Entity> entities);
}
