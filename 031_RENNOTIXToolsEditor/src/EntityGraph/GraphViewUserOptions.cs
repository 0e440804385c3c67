/*
 * Holds two on/off graph view options as read-only SimpleCondition instances, each created once
 * with a string key and a boolean. Their properties carry the attributes that supply each option's
 * display name, description and category.
 */
using RENNOTIX.Tools.ActionSystem;
using System.ComponentModel;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.Editor.EntityGraph
{
    public sealed class GraphViewUserOptions
    {
        [DisplayName("Clear on play")]
        [Description("Clear pin signal log automatically when entering play mode.")]
        [Category("Pin signal logging")]
        public SimpleCondition ClearOnPlay
        {
            get
            {
                return clearOnPlay;
            }
        }

        [Category("Find References")]
        [Description("Show colors on the entity's this pin when it is referenced.")]
        [DisplayName("Enable External Reference Coloring")]
        [Browsable(false)]
        public SimpleCondition EnableExternalReferenceColoring
        {
            get
            {
                return enableExternalReferenceColoring;
            }
        }

        private readonly SimpleCondition clearOnPlay = new SimpleCondition("PinSignalLogging.ClearOnPlay", true);
        private readonly SimpleCondition enableExternalReferenceColoring = new SimpleCondition("GraphView.ExternalReferenceColoring", false);
    }
}
