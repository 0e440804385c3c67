/*
 * Hosts two editors as dock windows (a shared material instance control and a lazily built class
 * editor) and adds resource actions that open them or insert a material entity. The constructor
 * registers both windows, subscribes to resource selection changes and builds the action group.
 * Each selection change recomputes three conditions that show or hide the actions. The action
 * handlers read the single selected resource, resolve it to an "mi" or "materialclass" id and call
 * the public edit methods, which prime an editor and activate its window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.Services;
using RENNOTIX.ToolsBase.Docking;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Tools.Exchange;
using Action = RENNOTIX.Tools.ActionSystem.Action;



namespace RENNOTIX.Tools.Editor.MaterialEditor
{
  [PluginDependency(typeof (IPanelService))]
  [PluginDependency(typeof(ISourceControlService))]
  [PluginDependency(typeof (IResourceActionsService))]
  [PluginDependency(typeof (IDOMService))]
  [PluginService(Description = "Shader Editor Service", Version = "1.0.0.1")]
  public sealed class MaterialEditorService : IMaterialEditorService, IPlugin
  {
    private readonly IResourceActionsService resourceActionsService;

    private MaterialClassEditor materialClassEditor;

    private const string MATERIAL_EDITOR_KEY = "MaterialEditorWindow";
    private const string MATERIAL_CLASS_EDITOR_KEY = "DockKey_MaterialClassEditor";

    /// <summary>
    /// Static, so the window factory registered in the constructor returns whatever control this
    /// field holds when the panel service calls it.
    /// </summary>
    private static MaterialInstanceEditorControl materialEditorControl;

    /// <summary>
    /// Recomputed on every resource selection change: true only for a single selected resource
    /// whose extension is "materialclass", ignoring case.
    /// </summary>
    private readonly SimpleCondition materialClassSelected = new SimpleCondition(null);
    /// <summary>
    /// True for a single "mi" resource, or a derived resource whose direct source is "mi"; gates
    /// the Edit Material action.
    /// </summary>
    private readonly SimpleCondition materialInstanceSelected = new SimpleCondition(null);
    /// <summary>
    /// Narrower than materialInstanceSelected: only a single non-derived "mi" resource, so Insert
    /// Material Overwrite hides for derived ids.
    /// </summary>
    private readonly SimpleCondition materialResourceSelected = new SimpleCondition(null);

    /// <summary>
    /// The injected manager is ignored and services come from ServiceManager.Instance. The control
    /// is created before its window factory is registered, so the factory never yields null. The
    /// class editor is registered through GetMaterialClassEditor, so it is built on first request.
    /// </summary>
    [PluginStartup]
    public MaterialEditorService(IServiceManager doNotUse)
    {
      materialEditorControl = new MaterialInstanceEditorControl();

      this.resourceActionsService = ServiceManager.Instance.GetServiceInstance<IResourceActionsService>();
      this.resourceActionsService.SelectedResourcesChanged += this.resourceActionsService_SelectedResourcesChanged;

      IPanelService panelservice = ServiceManager.Instance.GetServiceInstance<IPanelService>();
      panelservice.RegisterDockWindow(this.GetMaterialClassEditor, MATERIAL_CLASS_EDITOR_KEY);
      panelservice.InitializationFinished += this.panelService_InitializationFinished;

      panelservice.RegisterDockWindow(() => materialEditorControl, MATERIAL_EDITOR_KEY);
      this.CreateResourceActions();
    }

    [PluginCanClose]
    public bool CanClose()
    {
      return true;
    }

    /// <summary>
    /// Only one level of derivation is checked here. For example, "a.MI" is used as is, and an id
    /// derived from "a.mi" is replaced by its source. Any other id trips the debug failure and
    /// returns without opening the window.
    /// </summary>
    public void EditMaterialInstance(ResourceID id)
    {
      ResourceID resourceID;
      if (id.Extension.ToLowerInvariant() == "mi")
      {
        resourceID = id;
      }
      else if (id.IsDerived && id.SourceResourceID.Extension.ToLowerInvariant() == "mi")
      {
        resourceID = id.SourceResourceID;
      }
      else
      {
        G2Debug.Fail("Invalid resource id passed to material instance editor: " + id);
        return;
      }

      materialEditorControl.StartEdit(resourceID);
      ServiceManager.Instance.GetServiceInstance<IPanelService>().ActivateDockWindow(MATERIAL_EDITOR_KEY);
    }

    public void EditMaterialClass(ResourceID id)
    {
      // The window is activated before the document opens. GetMaterialClassEditor creates the
      // editor if the window factory has not yet done so.
      ServiceManager.Instance.GetServiceInstance<IPanelService>().ActivateDockWindow(MATERIAL_CLASS_EDITOR_KEY);
      this.GetMaterialClassEditor().OpenDocument(id);
    }

    /// <summary>
    /// Needs a non-empty main selection, which the menu action ensures through SelectionNotEmpty.
    /// Every selected entity becomes a client of the new entity, but only the first one is checked
    /// for constraints and used as the creation parent.
    /// </summary>
    internal static void InsertMaterialForSelection(ResourceID resourceID)
    {
      List<Entity> selection = Singleton<SelectionManager>.Instance.GetMainSelection<Entity>().ToList();
      List<EntityReference> parents = selection.Select(ent => new EntityReference(ent.ID)).ToList();

      Entity mainEntity = selection[0];

      ConstraintResult result = EntityConstraints.CheckCreateEntityConstraint(mainEntity, null);
      result = EntityFileActions.TryEnsureModifiableWithDialogOnError(result);
      if (!result.IsAllowed)
      {
        return;
      }

      // Groups entity creation, setting Clients and changing the selection into one command.
      // Commit is reached only if all three steps return normally.
      using (CompositeCommandScope _ = new CompositeCommandScope("Inserting material entity"))
      {
        Entity entity = AuxillaryEntityCommands.CreateEntityFromResourceID(resourceID, mainEntity, true);
        entity.SetPropertyValue("Clients", parents);
        Singleton<SelectionManager>.Instance.SetMainSelection(new[] {entity});
        _.Commit();
      }
    }

    /// <summary>
    /// All three actions use HideWhenDisabled, so they disappear rather than grey out when their
    /// condition is false.
    /// </summary>
    private void CreateResourceActions()
    {
      ActionGroup group = new ActionGroup("MaterialEditorService.ResourceActions")
      {
        IsSeparated = true
      };


      DelegateAction action = new DelegateAction("MaterialEditorService.EditMaterialClass", "Edit Materialclass", this.materialClassSelected, this.OnEditMaterialClass);
      action.HideWhenDisabled = true;
      action.Tag = "materialclass";
      group.AddAction(action, true);

      action = new DelegateAction("MaterialEditorService.EditMaterial", "Edit Material", this.materialInstanceSelected, this.OnEditMaterialInstance);
      action.HideWhenDisabled = true;
      action.Tag = "materialinstance";
      group.AddAction(action, true);


      Condition selectionNotEmpty = Singleton<ActionManager>.Instance.GetCondition("SelectionNotEmpty");
      // Enabled only when both a non-derived "mi" resource and at least one scene entity are
      // selected.
      action = new DelegateAction("MaterialEditorService.InsertMaterialForSelection", "Insert Material Overwrite", CompoundCondition.AND(new Condition[] { this.materialResourceSelected, selectionNotEmpty }), this.OnInsertMaterialForSelection);
      action.Description = "Insert material as a child of selection to overwrite current mesh materials";
      action.HideWhenDisabled = true;
      action.Tag = "materialinstance";
      group.AddAction(action, true);

      resourceActionsService.CustomResourceActionGroups.AddAction(group, true);
    }

    private void panelService_InitializationFinished()
    {
      DelegateAction action = new DelegateAction("MaterialEditor.ShaderEditor", "Shader Editor", "Tools.Default", null, this.ShowShaderEditor);

      DelegateAction action3 = new DelegateAction("MaterialEditor.ShowMaterialEditor", "Material Editor", "Tools.Default", null, this.ShowMaterialEditor);
    }

    /// <summary>
    /// Builds the class editor on first use and reuses that one instance afterwards.
    /// </summary>
    private MaterialClassEditor GetMaterialClassEditor()
    {
      return this.materialClassEditor ?? (this.materialClassEditor = new MaterialClassEditor());
    }

    private void ShowShaderEditor(Action a)
    {
      ServiceManager.Instance.GetServiceInstance<IPanelService>().ActivateDockWindow(MATERIAL_CLASS_EDITOR_KEY);
    }

    private void ShowMaterialEditor(Action a)
    {
      materialEditorControl.StartEdit(ResourceID.Empty);
      ServiceManager.Instance.GetServiceInstance<IPanelService>().ActivateDockWindow(MATERIAL_EDITOR_KEY);
    }
   
    /// <summary>
    /// Does nothing unless exactly one resource is selected.
    /// </summary>
    private void OnEditMaterialClass(Action a)
    {
      if (this.resourceActionsService.SelectedResources.IsSingle())
      {
        this.EditMaterialClass(this.resourceActionsService.SelectedResources.Single());
      }
    }
    /// <summary>
    /// Takes the first selected entity, rebuilds an id from its type resource's source id and lets
    /// EditMaterialInstance validate it.
    /// </summary>
    private void EditMIEntity(Action a)
    {
      Entity mainSelection = Singleton<SelectionManager>.Instance.GetMainSelection<Entity>().First();
      ResourceID resourceID = new ResourceID(mainSelection.TypeResource.SourceResourceID.ToString ());
      EditMaterialInstance(resourceID);
    }
    /// <summary>
    /// Unlike EditMaterialInstance, this walks the whole derivation chain to its root. For example,
    /// an id derived from an id derived from "x.mi" resolves to "x.mi". The assert checks that the
    /// root is "mi".
    /// </summary>
    private void OnEditMaterialInstance(Action a)
    {
      if (this.resourceActionsService.SelectedResources.IsSingle())
      {
        ResourceID resourceID = this.resourceActionsService.SelectedResources.Single();
        while (resourceID.IsDerived)
        {
          resourceID = resourceID.SourceResourceID;
        }
        G2Debug.Assert(resourceID.Extension.Equals("mi", StringComparison.InvariantCultureIgnoreCase));

        this.EditMaterialInstance(resourceID);
      }
    }
    private void OnInsertMaterialForSelection(Action a)
    {
      if (resourceActionsService.SelectedResources.IsSingle())
      {
        InsertMaterialForSelection(resourceActionsService.SelectedResources.Single());
      }
    }

    /// <summary>
    /// A selection of zero or several resources clears both material conditions. For example, one
    /// derived resource whose source is "mi" sets materialInstanceSelected true and
    /// materialResourceSelected false, so Edit Material shows but Insert hides.
    /// </summary>
    private void resourceActionsService_SelectedResourcesChanged()
    {
      this.materialClassSelected.Value = this.resourceActionsService.SelectedResources.IsSingle() && (this.resourceActionsService.SelectedResources.Single().Extension.ToLowerInvariant() == "materialclass");

      ResourceID singleSelectedResourceIDWIthoutDerivationLimit = this.resourceActionsService.SelectedResources.IsSingle() ? this.resourceActionsService.SelectedResources.Single() : null;

      if (singleSelectedResourceIDWIthoutDerivationLimit != null)
      {
        this.materialInstanceSelected.Value = ((singleSelectedResourceIDWIthoutDerivationLimit.IsDerived == false) && (singleSelectedResourceIDWIthoutDerivationLimit.Extension.ToLowerInvariant() == "mi")) ||
                                              ((singleSelectedResourceIDWIthoutDerivationLimit.IsDerived) && (singleSelectedResourceIDWIthoutDerivationLimit.SourceResourceID.Extension.ToLowerInvariant() == "mi"));

        this.materialResourceSelected.Value = ((singleSelectedResourceIDWIthoutDerivationLimit.IsDerived == false) && (singleSelectedResourceIDWIthoutDerivationLimit.Extension.ToLowerInvariant() == "mi"));
      }
      else
      {
        this.materialInstanceSelected.Value = false;
        this.materialResourceSelected.Value = false;
      }
    }    
  }
}
