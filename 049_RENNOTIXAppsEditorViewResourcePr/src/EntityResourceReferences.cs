/*
 * Collects the resource references of one editor entity, held in a LiveEntityNode, into three
 * groups: its non-empty ResourceID properties, its type resource, and, when it is a top-level
 * entity of a template scene, a derived entity-template reference. The constructor fills all the
 * groups once, and the public properties hand them out unchanged. AllUnique walks every group
 * through All and merges references by target ID. Each resource then appears once, is install-time
 * if any source was, and keeps the most restrictive streaming policy.
 */
namespace RENNOTIX.Apps.Editor.View.ResourceProfiler;
using System;
using System.Collections.Generic;
using RENNOTIX.Base.Model.EngineResourceGraph;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Base.Model.Errors;

internal sealed class EntityResourceReferences
{
    #region Constants
    private const bool INSTALL_TIME     = true;
    private const bool NOT_INSTALL_TIME = false;
    #endregion

    #region Fields
    private readonly LiveEntityNode node;
    private readonly Dictionary<string, TemporaryResourceReference> properties;
    private readonly IEnumerable<TemporaryResourceReference> types;
    private readonly TemporaryResourceReference templateRootEntityTemplate;
    #endregion

    #region Construction
    public EntityResourceReferences(Entity entity, GlobalResourceGraphState globalResourceGraphState, ResourceID sceneResourceID)
        : this(new LiveEntityNode(entity, globalResourceGraphState), sceneResourceID) { }

    public EntityResourceReferences(LiveEntityNode node, ResourceID sceneResourceID)
    {
        this.node = node;
        properties = new Dictionary<string,TemporaryResourceReference>();

        //
        // Enumerate properties:
        //
        foreach(RENNOTIX.Tools.TypeSystem.PropertyInfo pi in node.Entity.PropertyInfos)
        {
            // Only properties whose data type maps to ResourceID are considered, and properties
            // that SceneBinding reports as exposed are skipped.
            if(TypeInfoManager.GetType(pi.DataTypeID) == typeof(ResourceID) && !SceneBinding.IsExposedProperty(node.Entity, pi.Name))
            {
                ResourceID resourceID = (ResourceID)node.Entity.GetInitialPropertyValue(pi.Name);
                // Empty IDs are dropped, so the Properties map holds no reference that targets
                // nothing.
                if(!resourceID.IsEmpty)
                    properties.Add(pi.Name, CreatePropertyResourceReference(resourceID, pi, node));
            }
        }

        //
        // Enumerate types:        
        //
        List<TemporaryResourceReference> types = new List<TemporaryResourceReference>();
        ResourceID typeResource = node.Entity.TypeResource;
        // The scene type resource is excluded, and the type ID is recorded with its
        // platform-neutral extension rather than the extension it currently has.
        if(typeResource != null && typeResource != EntityType.SCENE_TYPE_RESOURCE)
            types.Add(CreateTypeResourceReference(typeResource.ReplaceExtension(typeResource.PlatformNeutralExtension), node));
        this.types = types;

        //
        // Add template reference if we're the root node of a template:
        //
        if(!ResourceIDExtension.IsNullOrEmpty(sceneResourceID) && sceneResourceID.Extension.Equals("template", StringComparison.OrdinalIgnoreCase) && node.Entity.Parent == node.Entity.Scene)
        {
            // Reached only when the scene ID has a "template" extension (compared
            // case-insensitively) and the entity's parent is the scene itself; in every other case
            // the field stays null.
            TemporaryResourceReference reference = CreateTemplateRootEntityTemplateReference(node, sceneResourceID);
            templateRootEntityTemplate = reference;
        }
    }
    #endregion

    #region Public Properties
    public LiveEntityNode Node
    {
        get { return node; }
    }

    public Dictionary<string, TemporaryResourceReference> Properties
    {
        get { return properties; }
    }

    public IEnumerable<TemporaryResourceReference> Types
    {
        get { return types; }
    }

    public TemporaryResourceReference TemplateRootEntityTemplate
    {
        get { return templateRootEntityTemplate; }
    }
    #endregion

    #region Private Properties
    /// <summary>
    /// Yields property references first, then type references, then the template reference if one
    /// exists, so the same target can appear more than once.
    /// </summary>
    private IEnumerable<TemporaryResourceReference> All
    {
        get
        {
            foreach(TemporaryResourceReference reference in properties.Values)
                yield return reference;
            foreach(TemporaryResourceReference reference in types)
                yield return reference;

            if(templateRootEntityTemplate != null)
                yield return templateRootEntityTemplate;
        }
    }
    #endregion

    #region Public Properties
    public IEnumerable<TemporaryResourceReference> AllUnique
    {
        get
        {
            // No error context is available here, so null is passed on to GetMostRestrictive.
            IErrorMessageContext context = null;
            Dictionary<ResourceID, TemporaryResourceReference> map    = new Dictionary<ResourceID,TemporaryResourceReference>();
            foreach(TemporaryResourceReference reference in All)
            {
                TemporaryResourceReference existingReference;
                // For example, a property reference that is not install-time, followed by a type
                // reference to the same ID that is, merges into one install-time reference whose
                // source is the later reference.
                if(map.TryGetValue(reference.Target.ID, out existingReference))
                {
                    map[reference.Target.ID] = new TemporaryResourceReference(
                        reference.Source,
                        reference.Target.ID,
                        existingReference.InstallTime || reference.InstallTime,
                        StreamingPolicyUtil.GetMostRestrictive(existingReference.StreamingPolicy, reference.StreamingPolicy, context));
                }
                else
                {
                    map[reference.Target.ID] = reference;
                }
            }
            // A fresh map is built on every read, so the result reflects the current groups and is
            // never cached.
            return map.Values;
        }
    }
    #endregion

    #region Helper Left
    private static TemporaryResourceReference CreateTemplateRootEntityTemplateReference(LiveEntityNode node, ResourceID sceneResourceID)
    {
        // For a node named Crate this yields "/Crate.entitytemplate", which replaces the scene
        // ID's root parameters before the "entitytemplate" ID is derived from it.
        string path        = string.Format("/{0}.entitytemplate", node.Name);
        ResourceID targetResourceID = sceneResourceID.ReplaceRootParameters(path).CreateDerivedResourceID("entitytemplate");
        // Template references are install-time and never streamable.
        return new TemporaryResourceReference(node, targetResourceID, INSTALL_TIME, StreamingPolicy.NonStreamable);
    }

    internal static TemporaryResourceReference CreatePropertyResourceReference(ResourceID resourceID, PropertyInfo pi, EntityNode node)
    {
        // The policy depends on the property's Streamable and MediaStreamable flags as well as on
        // the referenced ID.
        StreamingPolicy policy = StreamingPolicyUtil.GetEntityPropertyResourceReferencePolicy(
            pi.Streamable,
            pi.MediaStreamable,
            resourceID);

        // Property references are never install-time.
        return new TemporaryResourceReference(node, resourceID, NOT_INSTALL_TIME, policy);
    }

    /// <summary>
    /// Type references are always install-time entity-type references.
    /// </summary>
    internal static TemporaryResourceReference CreateTypeResourceReference(ResourceID resourceID, EntityNode node)
    {
        return new TemporaryResourceReference(node, resourceID, INSTALL_TIME, StreamingPolicy.EntityType);
    }
    #endregion
}
