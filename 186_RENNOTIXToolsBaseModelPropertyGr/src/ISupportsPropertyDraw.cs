/*
 * Lets a property value paint itself into given bounds, request repaints and choose image-click
 * behavior.
 */
using System;
using System.Drawing;

namespace RENNOTIX.ToolsBase.Model.PropertyGrid
{
    public interface ISupportsPropertyDraw
    {
        void DrawValue(Graphics g, Rectangle bounds);

        event Action ValueRedrawNeeded;

        PropertyImageClickBehavior ImageClickBehavior { get; }

        void ImageClicked(IPropertyEditorFactory factory);
    }
}
