/*
 * Bundles what a customization needs about one graph element: its provider, element, graph control
 * and entity. Entity starts equal to EntitySource. TryResolvingAsExposedInterface may later point
 * Entity at the entity referenced by an exposed interface, while EntitySource always keeps the
 * entity the data was created with.
 */
using RENNOTIX.Tools.GraphControl;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Editor.Services;
using RENNOTIX.ToolsBase.Model.PluginServices;

namespace RENNOTIX.Editor.GraphViewCustomization
{
    public class ElementGadgetCustomizationData
    {
        public ElementGadgetCustomizationData(IElementCustomizationProvider provider, IElement element, Entity entity, IGraphControl graphControl)
        {
            this.Provider = provider;
            this.EntitySource = entity; // might be a gadget
            this.Entity = entity; 
            this.Element = element;
            this.GraphControl = graphControl;
        }

        public bool TryResolvingAsExposedInterface(string exposedInterfaceType)
        {
            // The lookup always starts from EntitySource, not from Entity. Repeated calls
            // therefore resolve from the original entity rather than from an earlier redirect.
            EntityReference exposedInterfaceEntity = this.EntitySource.GetExposedInterfaceEntity(exposedInterfaceType);
            if (exposedInterfaceEntity != null)
            {
                // first seen with RPGActor entity - its ExposedInterface who has serialized the state proxy entity
                // so we post rewire the underlying entity, so that all dynamic entity narrowing still works
                var scene = ServiceManager.Instance.GetServiceInstance<IDOMService>();
                // Without a DOM service, Entity stays unchanged and the method returns false.
                if (scene != null)
                {
                    this.Entity = scene.CurrentScene.FindEntity(exposedInterfaceEntity.entityID);
                    return true;
                }
            }
            return false;
        }

        public IElementCustomizationProvider Provider { get; private set; }

        public IElement Element { get; private set; }

        public IGraphControl GraphControl { get; private set; }

        public Entity Entity { get; private set; }

        public Entity EntitySource { get; private set; }
    }
}
