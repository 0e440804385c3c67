/*
 * Obsolete interface with one method for suppressing control updates.
 */
using System;

namespace RENNOTIX.ToolsBase.Model.PropertyGrid
{
    [Obsolete]
    public interface INeedsUpdateSuppression
    {
        void SuppressUpdateControl();
    }
}
