using System;
using System.Collections.Generic;
using System.Linq;

using RENNOTIX.Base.Model.EntityValidation;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Tools.UserDialog;
using Util = RENNOTIX.Tools.Editor.Model.Util;

namespace RENNOTIX.Editor.EntityCommands
{
  /// <summary>
  /// Creates, prepares and executes commands that affect composite entities.
  /// </summary>
  public static class CoreEntityCommands
  {
    /// <summary>
    /// The value to be used to signal that an entity property shall be reset to its default.
    /// </summary>
    public static readonly object DefaultPropertyValue = SetPropertiesCommand.DefaultValue;

    private const string TRANSFORM_CUSTOM_SET_COMMAND_NAME = "TransformSet";

    #region CTor

    static CoreEntityCommands()
    {
      // Registered once per process, before first use of any member, so every CompositeCommand
      // built afterwards gets its runs of SetPropertiesCommand pruned by
      // OptimizeSetPropertyCommands.
      CompositeCommand.OptimizeCompositeCommand += OptimizeSetPropertyCommands;
    }

    #endregion

    #region Interface

    /// <summary>
    /// Determines whether a connection between the two entities is currently valid and therefore can
    /// be stored in the scene.
    /// </summary>
    public static bool IsConnectionValid(Entity sourceEntity, Entity destinationEntity) => GetEntityForStoringPinConnection(sourceEntity, destinationEntity) != null;

    /// <summary>
    /// Creates a new entity and places it as a direct child of a parent entity. 
    /// </summary>
    /// <param name="parent">The parent entity that is to hold the entity.</param>
    /// <param name="typeResource">The type catalog resource id of the entity to create.</param>
		/// <param name="entityName">The new entity's name.</param>
    /// <param name="exposeInGraph">Show the new entity in the graph.</param>
		/// <param name="brick">If a brick is specified, the entity is added to this brick, otherwise it is added to the scene.</param>
    /// <returns>The new entity.</returns>
    public static Entity CreateEntity(Entity parent, ResourceID typeResource, string entityName, bool exposeInGraph, BrickFile brick = null)
    {
      return CreateEntity(parent, typeResource, entityName, null, exposeInGraph, brick);
    }

    /// <summary>
    /// Creates a new entity and places it as a direct child of a parent entity. 
    /// </summary>
    /// <param name="parent">The parent entity that is to hold the entity.</param>
    /// <param name="typeResource">The type catalog resource id of the entity to create.</param>
    /// <param name="entityName">The new entity's name.</param>
    /// <param name="properties">The properties to initialize the new entity with.</param>
    /// <param name="exposeInGraph">Show the new entity in the graph.</param>
    /// <param name="brick">If a brick is specified, the entity is added to this brick, otherwise it is added to the scene.</param>
    /// <returns>The new entity.</returns>
    public static Entity CreateEntity(Entity parent, ResourceID typeResource, string entityName, Dictionary<string, object> properties, bool exposeInGraph, BrickFile brick = null)
    {
      var command = new CreateEntityCommand("Create entity", parent, typeResource, entityName, properties, exposeInGraph, brick);
      CommandManager.ExecuteCommand(command);
      return command.CreatedEntity;
    }

    /// <summary>
    /// Deletes an entity from its containing scene.
    /// </summary>
    /// <param name="entity">The entity to delete.</param>
    public static void DeleteEntity(Entity entity)
    {
      DeleteEntities(entity.Scene, new[] { entity });
    }

    /// <summary>
    /// Deletes a set of entities from their containing scene.
    /// </summary>
    /// <param name="scene">The scene where the entities are placed in.</param>
    /// <param name="entities">The entities to delete.</param>
    public static void DeleteEntities(Scene scene, IEnumerable<Entity> entities)
    {
      // Make sure entities are disjoint.
      var disjointEntities = Util.CreateDisjointEntitySet(entities);

      var deselectCommand = new DeselectEntitiesCommand("Deselect Entities", scene, disjointEntities);
      var disconnectCommand = new DisconnectEntitiesCommand("Disconnect Entities", scene, disjointEntities, true, false, true);
      // All three commands are built before any runs, so each captures the selection, connections
      // and hierarchy as they stood before deletion.
      var removeCommand = new DeleteEntitiesCommand("Remove Entities", scene, disjointEntities);

      // Grouped so one undo restores the entities, their connections and the selection together.
      CommandManager.BeginCommand("Delete Entities");
      // Order matters: deselect first so nothing selected points at a removed entity, then
      // disconnect while the entities still sit in the hierarchy, then remove.
      CommandManager.ExecuteCommand(deselectCommand);
      CommandManager.ExecuteCommand(disconnectCommand);
      // Called after the disconnect has run and before removal; the disconnect command keeps what
      // it needs for undo.
      disconnectCommand.ClearEntityReferences();
      CommandManager.ExecuteCommand(removeCommand);
      CommandManager.EndCommand();
    }

    /// <summary>
    /// Moves a set of entities to a new parent.
    /// </summary>
    /// <param name="scene">The scene where the entities are placed in.</param>
    /// <param name="entities">The entities to move.</param>
    /// <param name="destination">The new parent entity.</param>
    public static void MoveEntities(Scene scene, IEnumerable<Entity> entities, Entity destination)
    {
      // Disjoint set, so a child is never moved on its own next to its moved ancestor.
      var entitySet = Util.CreateDisjointEntitySet(entities);

      // The entities that are currently selected.
      var selectedEntities = new List<Entity>(SelectionManager.Instance.GetMainSelection<Entity>());

      // The entity that holds the context.
      var contextEntity = scene.ContextEntity;

      // The current parent of each entity.
      var oldParents = new MultiMap<Entity, Entity>();

      // Filled only while executing; holds names changed to avoid clashes in the destination, and
      // undo clears it so a redo records again.
      var oldNames = new Dictionary<Entity, string>();

      // The current transform of each entity.
      var oldTransforms = new Dictionary<Entity, Matrix43>();

      // The new transform of each entity.
      var newTransforms = new Dictionary<Entity, Matrix43>();

      // All interfaces that point to elements that moved need to be modified first.
      var interfacesToUnexpose = new List<KeyValuePair<Entity, string>>();

      // All pinconnetions to these entities need to be removed.
      // Certain connections need to be adapted to a parent-child style again.
      var pinConnectionsToRestore = new Set<PinConnection>();
      var pinConnectionsToRemove = new Set<PinConnection>();

      // All entitiy reference exposings need to be removed.
      var exposingsToRemove = new List<SExposedEntityInfo>();
      // Aliases are captured before the command runs; they are cleared on execute and restored
      // last on undo.
      var propertyAliases = EntityReferenceCommandHelpers.GetPropertyAliasesTo(entitySet);

      // Find data dependent on moved entities.
      foreach (var entity in entitySet)
      {
        var parent = entity.Parent;
        // Entities are grouped by old parent, so undo moves each group back under the parent it
        // came from.
        oldParents.Add(parent, entity);

        // Records an old and new transform only for entities whose local matrix would change, so
        // world position is kept after reparenting.
        CalculateNewTransforms(entity, destination, oldTransforms, newTransforms);

        // Walks the exposure chain upward and collects every interface exposed from this entity,
        // to be unexposed before the move.
        for (var chain = new InterfaceRemovalList(scene, entity, null); chain.HasExposedInterfaces; chain = chain.GetNextInChain())
          foreach (var interfaceName in chain.InterfaceNames)
            interfacesToUnexpose.Add(new KeyValuePair<Entity, string>(chain.SourceEntity, interfaceName));

        EntityData parentData = entity.EntityData.Parent;
        foreach (KeyValuePair<string, EntityReference> exposing in parentData.ExposedEntities)
        {
          if (exposing.Value == entity.Ref)
          {
            var info = new SExposedEntityInfo
            {
              ExposedEntity = entity,
              ExposeName = exposing.Key,
              Parent = parent
            };
            exposingsToRemove.Add(info);
          }
        }

        // Every connection touching the entity is removed. Those with both ends inside the moved
        // set are also restored under the destination, as the pair keeps its relation there.
        foreach (PinConnection pinConnection in parent.GetPinConnectionsToFromEntity(entity))
        {
          var toEntity = scene.FindEntity(pinConnection.ToEntity);
          var fromEntity = scene.FindEntity(pinConnection.FromEntity);
          if (fromEntity == entity)
          {
            if (entitySet.Contains(toEntity))
              pinConnectionsToRestore.Add(pinConnection);
          }
          else if (toEntity == entity)
          {
            if (entitySet.Contains(fromEntity))
              pinConnectionsToRestore.Add(pinConnection);
          }

          // Added whether or not it is restored, so the old parent never keeps a connection to an
          // entity that has left.
          pinConnectionsToRemove.Add(pinConnection);
        }
      }

      var command = new DelegateCommand("Move entities",
        () =>
        {
          // Selection is cleared during the change and set again at the end, so selection
          // listeners never see a half-moved hierarchy.
          SelectionManager.Instance.SetMainSelection(new List<Entity>());

          if (entitySet.Contains(scene.ContextEntity))
            scene.ContextEntity = scene; // Destination may not match ContextEntity when moving to parent, so set it to scene (root).

          EntityReferenceCommandHelpers.ClearPropertyAliases(propertyAliases);

          // Connections and exposures are removed before the move, while each still resolves under
          // its old composite.
          foreach (var pinConnection in pinConnectionsToRemove)
          {
            var compositeEntity = CommandHelpers.GetCompositeEntity(pinConnection, scene);
            compositeEntity.RemovePinConnection(pinConnection);
          }

          foreach (var interfaceToUnexpose in interfacesToUnexpose)
          {
            var entity = interfaceToUnexpose.Key;
            var parentData = entity.Parent;
            var interfaceName = interfaceToUnexpose.Value;
            parentData.RemoveExposedInterface(interfaceName);
          }

          foreach (SExposedEntityInfo exposingToRemove in exposingsToRemove)
          {
            EntityData parentData = exposingToRemove.Parent.EntityData;
            parentData.SetExposedEntity(exposingToRemove.ExposeName, new EntityReference());
          }

          // Names are made unique only after the move, since uniqueness is checked against the
          // destination's children.
          Entity.MoveEntities(entitySet, destination);

          foreach (var entity in entitySet)
          {
            var newName = EntityNaming.GetUniqueEntityName(entity, destination, entity.Name);
            if (newName != entity.Name)
            {
              oldNames.Add(entity, entity.Name);
              entity.Name = newName;
            }
          }

          // Transforms are set after reparenting because the new matrices are relative to the
          // destination.
          foreach (var newTransform in newTransforms)
          {
            newTransform.Key.SetPropertyValue("m_mTransform", newTransform.Value);
          }

          // Connections are restored after the move so both ends are children of the destination.
          foreach (var pinConnection in pinConnectionsToRestore)
          {
            destination.AddPinConnection(pinConnection);
          }

          scene.ContextEntity = contextEntity;
          SelectionManager.Instance.SetMainSelection(selectedEntities);
        },
        () =>
        {
          SelectionManager.Instance.SetMainSelection(new List<Entity>());

          if (entitySet.Contains(scene.ContextEntity))
            scene.ContextEntity = scene;

          foreach (var pinConnection in pinConnectionsToRestore)
          {
            var compositeEntity = CommandHelpers.GetCompositeEntity(pinConnection, scene);
            compositeEntity.RemovePinConnection(pinConnection);
          }

          // Moving back comes before re-adding the old connections, so GetCompositeEntity finds
          // each one's original composite.
          foreach (var parent in oldParents.Keys)
            Entity.MoveEntities(oldParents[parent], parent);

          foreach (var entity in entitySet)
          {
            if (oldNames.ContainsKey(entity))
              entity.Name = oldNames[entity];
          }
          // Cleared so a redo records renames against the destination state of that time.
          oldNames.Clear();

          foreach (var oldTransform in oldTransforms)
          {
            oldTransform.Key.SetPropertyValue("m_mTransform", oldTransform.Value);
          }

          foreach (var pinConnection in pinConnectionsToRemove)
          {
            var compositeEntity = CommandHelpers.GetCompositeEntity(pinConnection, scene);
            compositeEntity.AddPinConnection(pinConnection);
          }

          foreach (var interfaceToUnexpose in interfacesToUnexpose)
          {
            var entity = interfaceToUnexpose.Key;
            var parentData = entity.Parent;
            var interfaceName = interfaceToUnexpose.Value;
            parentData.AddExposedInterface(interfaceName, entity.Ref);
          }

          foreach (SExposedEntityInfo exposingToRemove in exposingsToRemove)
          {
            EntityData parentData = exposingToRemove.Parent.EntityData; 
            parentData.SetExposedEntity(exposingToRemove.ExposeName, exposingToRemove.ExposedEntity.Ref);
          }

          EntityReferenceCommandHelpers.RestorePropertyAliases(propertyAliases);
          scene.ContextEntity = contextEntity;
          SelectionManager.Instance.SetMainSelection(selectedEntities);
        });

      CommandManager.BeginCommand("Move entities");
      CommandManager.ExecuteCommand(command);
      CommandManager.EndCommand();
    }

    /// <summary>
    /// Adds a list of entities to a composite entity as direct children.
    /// </summary>
    /// <param name="entities">The entities to be added.</param>
    /// <param name="composite">The composite that is to hold the entities.</param>
    /// <param name="brick">If not null, when adding the entities, the file backing for the owned files is set to this brick.</param>
    public static void AddChildrenToComposite(IEnumerable<Entity> entities, Entity composite, EntityFile brick = null)
    {
      // Copied once so execute and undo act on the same entities even if the source sequence
      // changes later.
      var list = new List<Entity>(entities);
      var command = new DelegateCommand("Add Children to composite",
        () => { composite.AddChildren(list, brick); },
        () => { composite.RemoveChildren(list); });

      CommandManager.ExecuteCommand(command);
    }

    /// <summary>
    /// Renames an entity.
    /// </summary>
    /// <param name="entity">The entity to be renamed.</param>
    /// <param name="newName">The new desired name of the entity.</param>
    public static void RenameEntity(Entity entity, string newName)
    {
      Command command = CreateRenameEntityCommand(entity, newName);
      CommandManager.ExecuteCommand(command);
    }

    /// <summary>
    /// Automatically renames entities based on heuristic naming convention
    /// </summary>
    /// <param name="entities">The entities to be renamed.</param>
    public static void AutoRenameEntitiesByType(IEnumerable<Entity> entities)
    {
      // One undo step for all renames; each RenameEntity runs inside this group.
      CommandManager.BeginCommand("Auto renaming entities by type");

      foreach (Entity entity in entities)
      {
        var isAspect = AspectUtil.IsAspectTypeResource(entity.TypeResource);
        ResourceID resourceID;
        if(isAspect)
        {
          // For aspect types the name is based on the first listed type; an empty list makes First
          // throw.
          var knownTypes = AspectUtil.GetTypeList(entity.TypeResource, false);
          resourceID = knownTypes.First();
        }
        else
        {
          resourceID = entity.TypeResource;
        }
        var siblings = entity.Parent.Children.Select(child => child.Name);
        // The entity's own name is left out of the taken names, so it can keep its current name if
        // that already fits.
        var names = new HashSet<string>(siblings);
        names.Remove(entity.Name);

        var baseName = EntityNaming.GetInitialEntityName(resourceID);
        var newName = EntityNaming.GetUniqueEntityName(resourceID, names, baseName);

        RenameEntity(entity, newName);
      }

      CommandManager.EndCommand();
    }

    /// <summary>
    /// Default "SelectEntities" ignores frozen entities.
    /// </summary>
    /// <param name="entities"></param>
    private static IEnumerable<Entity> FilterOutFrozenEntities(IEnumerable<Entity> entities)
    {
      // Only entities that are not frozen remain.
      return entities.Where(e => e.IsFrozen == false);
    }

    public static void SelectEntitiesOmitFrozen(IEnumerable<Entity> entities)
    {
      SelectEntities(FilterOutFrozenEntities(entities));
    }

    /// <summary>
    /// Selects a set of entities in the scene if it is not already selected.
    /// </summary>
    /// <param name="entities">The entities to select.</param>
    public static void SelectEntities(IEnumerable<Entity> entities)
    {
      // Done before the comparison so a scene entry cannot make the sets differ and add an empty
      // command.
      var filteredEntities = FilterOutSceneEntity(entities);

      
      // No command when the selection is unchanged, so repeated clicks add no undo entries.
      if (!EnumerableUtil.ContainsSameItems(SelectionManager.Instance.GetMainSelection<Entity>(), filteredEntities))
      {
        Command command = CreateSelectEntitiesCommand(filteredEntities);
        CommandManager.ExecuteCommand(command);
      }
    }

    /// <summary>
    /// Selects a set of entities in the scene, independently of whether they are already selected or not.
    /// This allows components to "reconfirm" a selection; otherwise the first subscriber to the ForcedSelectionChanged event could "eat" the change
    /// For example: EOViewport needs to reconfirm when a parent with an EO is selected..
    /// </summary>
    /// <param name="entities">The entities to select.</param>
    public static void SelectEntitiesWithForcedReselection(IEnumerable<Entity> entities) 
    {
      // Always executes, even for the same selection, so ForcedSelectionChanged subscribers get
      // notified again.
      Command command = CreateSelectEntitiesCommand(FilterOutSceneEntity(entities));
      CommandManager.ExecuteCommand(command);
    }

    /// <summary>
    /// Selects a set of entities in the scene if it is not already selected.
    /// It will also ask whether hidden entities should be selected as well.
    /// </summary>
    /// <param name="entities">The entities to select.</param>
    /// <param name="askSelectHidden">Determines whether hidden entites should be selected as well.</param>
    public static void SelectEntities(IEnumerable<Entity> entities, bool askSelectHidden)
    {
      if (askSelectHidden)
      {
        var hidden = new List<Entity>();
        var visible = new List<Entity>();
        foreach (Entity entity in entities)
        {
          if (entity.IsHidden)
            hidden.Add(entity);
          else
            visible.Add(entity);
        }

        if(hidden.Count > 0)
        {
          var question = new DialogQuestion(
            "Selecting hidden entities",
            "You are about to select hidden entities. Would you like to unhide and select these?",
            new[] { DialogQuestion.Yes, DialogQuestion.No },
            DialogQuestion.No
            );
          var answer = Dialog.Ask(question);
          // Index 0 matches DialogQuestion.Yes, the first of the two options shown.
          if(answer == 0) // Yes
            SetEditorHiddenState(hidden, false);
          else // No
            entities = visible;
        }
      }
      SelectEntities(entities);
    }

    /// <summary>
    /// Sets a composite entity as the context for the scene.
    /// </summary>
    /// <param name="compositeEntity">The composite entity to be the context.</param>
    public static void SetContextEntity(Entity compositeEntity)
    {
      Command command = CreateSetContextEntityCommand(compositeEntity);
      CommandManager.ExecuteCommand(command);
    }

    /// <summary>
    /// Changes the type of an entity.
    /// </summary>
    /// <param name="entity">The entity whose type should be changed.</param>
    /// <param name="newTypeResource">The new type resource id.</param>
    /// <returns>The entity with the new type. May not be the same instance as the input, but will be referred to as "entity" from this method on.</returns>
    public static Entity ReplaceEntityType(Entity entity, ResourceID newTypeResource)
    {
      ResourceID oldTypeResourceId = entity.TypeResource;

      // Same type gives no command, so no empty undo step.
      if (oldTypeResourceId == newTypeResource)
        return entity;

      Command command = new ReplaceEntityTypeCommand("Replace entity with other type", entity, newTypeResource);
      CommandManager.ExecuteCommand(command);
      // Returns the argument itself; callers keep using that reference.
      return entity;
    }

    /// <summary>
    /// Adds a tranform listener if the command dialog's entity is visible.
    /// While the listener is valid, a command can be created by calling SetProperty() with an array ({m_vPos, m_qOri, m_vScl}) whose respective values differ 
    /// and its last element is <see cref="CoreEntityCommands.DefaultPropertyValue"/>. The command which is automatically executed will contain exactly one
    /// <see cref="SetPropertiesCommand"/>, which is responsible to contain the newly calculated transformation.
    /// </summary>
    /// <param name="e">the Entity</param>
    /// <param name="t">The Transform changing callback, which is called whenever the array has a different value as the current value and its last element is <see cref="CoreEntityCommands.DefaultPropertyValue"/></param>
    public static void AddTransformListener(Entity e, TransformChanging t)
    {
      // One listener per entity; adding again replaces the one before.
      transformChangeListeners[e] = t;      
    }

    /// <summary>
    /// Removes a tranform listener if the command dialog's entity is visible.
    /// </summary>
    /// <param name="e">the Entity</param>
    public static void RemoveTransformListener(Entity e)
    {
      transformChangeListeners.Remove(e);
    }
    /// <summary>
    /// Static and keyed by entity, so a listener stays until RemoveTransformListener is called.
    /// </summary>
    private static Dictionary<Entity, TransformChanging> transformChangeListeners = new Dictionary<Entity, TransformChanging>();

    /// <summary>
    /// Set a number of properties.
    /// </summary>
    /// <param name="propertyValues">
    /// The properties to set, grouped by the entity they are to be set into.
    /// The key element of each mapping stands for the name of the property, while the 
    /// value element stands for the actual new property value.
    /// </param>
    public static void SetProperties(Dictionary<Entity, Dictionary<string, object>> propertyValues)
    {
      // Check custom commands by callback
      bool wasUsed = false;
      // Properties the transform listeners handled, removed below so the standard command never
      // sets them a second time.
      MultiMap<Entity, string> processedProperties = new MultiMap<Entity, string>();
      foreach (var pair in propertyValues)
      {
        var entity = pair.Key;

        foreach (var properties in pair.Value)
        {
          var propertyName = properties.Key;
          var customSetCommand = SetPropertiesCommand.GetCustomSetCommandConstraint(entity, propertyName);

          if (customSetCommand == TRANSFORM_CUSTOM_SET_COMMAND_NAME)
          {
            var objValue = properties.Value;
            TransformChanging tl;
            if (transformChangeListeners.TryGetValue(entity, out tl))
            {
              // The group opens only at the first handled transform, so plain property sets add no
              // extra nesting; every exit below must cancel or end it.
              if (!wasUsed)
              {
                CommandManager.BeginCommand("Set transform property");
                wasUsed = true;
              }
              // Compared by reference: the default marker is one shared object instance.
              bool isDefault = ReferenceEquals(objValue, DefaultPropertyValue);
              // The listener returns true when it has handled the value itself, often by running
              // its own commands inside this group.
              if (tl(objValue, isDefault))
                processedProperties.Add(entity, propertyName);
            }
          }
        }
      }

      // Remove processed values
      foreach (var propertyToRemove in processedProperties)
      {
        // Changes the caller's dictionaries in place; entities left with no properties are removed
        // entirely.
        var dictionary = propertyValues[propertyToRemove.Key];
        dictionary.Remove(propertyToRemove.Value);
        if (dictionary.Count == 0) propertyValues.Remove(propertyToRemove.Key);
      }

      // If every property was handled by listeners, only the open group is ended.
      if (propertyValues.Count != 0) // Execute standard SetPropertiesCommand if an unprocessed value is left
      {
        var command = new SetPropertiesCommand(propertyValues);
        var verifyResult = command.VerifyEntityReferences();
        // The transform check runs only when the reference check passed, so only the first error
        // is shown.
        if (verifyResult == null)
          verifyResult = command.VerifyTransform();
        if (verifyResult != null)
        {
          Dialog.ShowError(verifyResult);

          // Cancelled so the listener commands already run in this group are dropped along with
          // the failed set.
          if (wasUsed)
            CommandManager.CancelCommand();

          return;
        }

        if (command.WillLoseInformationOnParentTransformSetting())
        {
          DialogQuestion question = new DialogQuestion("Confirm new parent", "The target entity's transformation is not known to the editor,\nif you continue you will loose the objects world space transformation.\nDo you want to continue?", DialogQuestion.YesNo, DialogQuestion.No);
          int result = Dialog.Ask(question);

          // The answer index is mapped back through the same option array to find the button
          // picked.
          if (DialogQuestion.YesNo[result] == DialogQuestion.No)
          {
            // No execution
            if (wasUsed)
              CommandManager.CancelCommand();

            return;
          }
        }

        // Preprocess comes after both checks and the confirmation, so a cancelled set never runs
        // it.
        command.Preprocess();
        CommandManager.ExecuteCommand(command);
      }
      if (wasUsed)
        CommandManager.EndCommand();
    }

    /// <summary>
    /// Sets a property value on a single entity.
    /// This is a convenience method for the common case where only one property is to be set on one entity.
    /// </summary>
    public static void SetProperty(Entity entity, string propertyName, object value)
    {
      SetPropertyInternal(entity, propertyName, value);
    }

    /// <summary>
    /// Resets a property to its default value.
    /// </summary>
    public static void ResetProperty(Entity entity, string propertyName)
    {
      SetPropertyInternal(entity, propertyName, SetPropertiesCommand.DefaultValue);
    }

    /// <summary>
    /// Sets a property to its default value instead of having it saved as having propertyDefaultValue
    /// as its value.
    /// </summary>
    /// <param name="entity">The entity</param>
    /// <param name="propertyName">The property name</param>
    public static void SetDefaultPropertyValue(Entity entity, string propertyName)
    {
      // Sets the type's concrete default value rather than the DefaultValue marker that
      // ResetProperty passes.
      var propertyInfo = entity.GetPropertyInfo(propertyName);
      var dynamicType = TypeInfoManager.GetDynamicType(propertyInfo.DataTypeID);
      object defaultValue = dynamicType.DefaultValue;
      SetPropertyInternal(entity, propertyName, defaultValue);
    }

    /// <summary>
    /// Creates a new property override for a specified brick with the last committed value.
    /// </summary>
    public static void CreatePropertyOverride(BrickFile brick, Entity entity, string propertyName)
    {
      var command = CreateCreatePropertyOverrideCommand(brick, entity, propertyName);
      CommandManager.ExecuteCommand(command);
    }

    /// <summary>
    /// Removes a property override for a given brick and entity, if present.
    /// </summary>
    public static void RemovePropertyOverride(BrickFile brick, Entity entity, string propertyName)
    {
      var command = CreateRemovePropertyOverrideCommand(brick, entity, propertyName);
      CommandManager.ExecuteCommand(command);
    }

    public static void OverrideDeleteEntities(BrickFile brick, IEnumerable<Entity> entities)
    {
      var command = CreateOverrideDeleteEntityCommand(brick, entities);
      CommandManager.ExecuteCommand(command);
    }

    public static void OverrideDeleteRestoreEntities(IEnumerable<Entity> entities)
    {
      var command = CreateOverrideDeleteRestoreEntityCommand(entities);
      CommandManager.ExecuteCommand(command);
    }
    
    private static void SetPropertyInternal(Entity entity, string propertyName, object value)
    {
      // Fresh dictionaries, because SetProperties removes entries from what it is given.
      var dictionary = new Dictionary<string, object> { { propertyName, value } };
      var entityPropertyPair = new Dictionary<Entity, Dictionary<string, object>> { { entity, dictionary } };
      SetProperties(entityPropertyPair);
    }

    /// <summary>
    /// Sets an editor override type of a property.
    /// </summary>
    public static void SetPropertyEditorType(Entity entity, string propertyName, ResourceID editorTypeID)
    {
      DelegateCommand command = CreateSetPropertyEditorTypeCommand(entity, propertyName, editorTypeID);
      CommandManager.ExecuteCommand(command);
    }

    /// <summary>
    /// Sets attribute override values for an entity.
    /// </summary>
    public static void SetEntityAttributeOverrides(string sCommandName, Entity entity, MultiMap<string, string> attributeOverrides)
    {
      var command = CreateSetEntityAttributeOverridesCommand(sCommandName, entity, attributeOverrides);
      CommandManager.ExecuteCommand(command);
    }

    public static void SetExtraData(string sCommandName, Entity entity, string key, object value)
    {
      var command = CreateSetExtraDataCommand(sCommandName, entity, key, value);
      CommandManager.ExecuteCommand(command);
    }

    public static void ClearExtraData(string sCommandName, Entity entity, string key)
    {
      var command = CreateClearExtraDataCommand(sCommandName, entity, key);
      CommandManager.ExecuteCommand(command);
    }

    /// <summary>
    /// Adds a connection between two pin.
    /// The connection is stored in an entity that logically owns it, and accounts for contract inheritance.
    /// </summary>
    /// <param name="sourceEntity">The entity that holds the pin with the name sourcePin.</param>
    /// <param name="fromPin">The "origin", an output pin name of the entity sourceEntity.</param>
    /// <param name="destinationEntity">The entity that holds the pin with the name destinationPin.</param>
    /// <param name="toPin">The "destination", an input pin name of the entity destinationEntity.</param>
    public static void AddConnection(Entity sourceEntity, string fromPin, Entity destinationEntity, string toPin)
    {
      Command command = CreateAddConnectionCommand(sourceEntity, fromPin, destinationEntity, toPin);
      CommandManager.ExecuteCommand(command);
    }

    /// <summary>
    /// Removes a connection between two pins.
    /// </summary>
    /// <param name="sourceEntity">The entity that holds the pin with the name sourcePin.</param>
    /// <param name="fromPin">The "origin", an output pin name of the entity sourceEntity.</param>
    /// <param name="destinationEntity">The entity that holds the pin with the name destinationPin.</param>
    /// <param name="toPin">The "destination", an input pin name of the entity destinationEntity.</param>
    public static void RemoveConnection(Entity sourceEntity, string fromPin, Entity destinationEntity, string toPin)
    {
      // The add command reversed, so it resolves the same owning composite; with no parent-child
      // relation that composite is null.
      Command command = CreateAddConnectionCommand(sourceEntity, fromPin, destinationEntity, toPin).Reverse("Remove connection");
      CommandManager.ExecuteCommand(command);
    }

    /// <summary>
    /// Adds an exposed pin to a composite entity.
    /// </summary>
    /// <param name="entity">The composite entity that is to get a new exposed pin.</param>
    /// <param name="pinName">The name of the pin.</param>
    /// <param name="pinDisplayName">The human-readable name of the pin.</param>
    /// <param name="helpText">The help text that describes the entity.</param>    
    /// <param name="type">The type of the pin.</param>
    /// <param name="isInputPin">Determines whether the pin is an input or an output pin.</param>
    public static void AddExposedPin(Entity entity, string pinName, string pinDisplayName, string helpText, ResourceID type, bool isInputPin)
    {
      Command command = new AddExposedPinCommand("Add exposed pin", entity, type, pinName, pinDisplayName, helpText, isInputPin);
      CommandManager.ExecuteCommand(command);
    }

    /// <summary>
    /// Removes an exposed pin from a composite entity.
    /// </summary>
    /// <param name="entity">The composite entity that is to get a new exposed pin.</param>
    /// <param name="pinName">The name of the pin.</param>
    /// <param name="isInputPin">Determines whether the pin is an input or an output pin.</param>
    public static void RemoveExposedPin(Entity entity, string pinName, bool isInputPin)
    {
      Command command = new RemoveExposedPinCommand("Remove exposed pin", entity, pinName, isInputPin);
      CommandManager.ExecuteCommand(command);
    }

    /// <summary>
    /// Exposes a pin of a contained entity to the composite entity.
    /// Also creates a connection to a pin in a contained entity.
    /// </summary>
    /// <param name="compositeEntity">The entity that is to get a new exposed pin.</param>
    /// <param name="exposedPinName">The name of the pin.</param>
    /// <param name="exposedPinDisplayName">The human-readable of the pin.</param>
    /// <param name="pinEntity">Determines the entity that owns the pin that anothe entity is connected to.</param>
    /// <param name="pinName">The name of the pin to which the new pin is exposed at.</param>
    /// <param name="isInputPin">Determines whether the pin is an input or an output pin.</param>
    /// <param name="helpText">The help text that describes the entity.</param>    
    public static void ExposePin(Entity compositeEntity, string exposedPinName, string exposedPinDisplayName, Entity pinEntity, string pinName, bool isInputPin, string helpText)
    {
      // Type taken from the inner pin, so the new outer pin matches it; a missing pin name fails
      // here.
      ResourceID pinTypeResource = (isInputPin ? pinEntity.InputPinInfos : pinEntity.OutputPinInfos).GetValue(p => p.Name == pinName).DataTypeID;
      // Adding the pin and connecting it make one undo step.
      CommandManager.BeginCommand("Expose pin");
      AddExposedPin(compositeEntity, exposedPinName, exposedPinDisplayName, helpText, pinTypeResource, isInputPin);
      // An input flows from the composite pin inward; an output flows from the inner pin out to
      // the composite.
      if (isInputPin)
        AddConnection(compositeEntity, exposedPinName, pinEntity, pinName);
      else
        AddConnection(pinEntity, pinName, compositeEntity, exposedPinName);
      CommandManager.EndCommand();
    }

    /// <summary>
    /// Modifies an exposed pin of a composite entity.
    /// </summary>
    /// <param name="entity">The composite entity that holds the pin.</param>
    /// <param name="pinName">The name of the pin that is to be changed.</param>
    /// <param name="newPinName">The new name of the pin.</param>
    /// <param name="newDisplayName">The new human-readable name of the pin.</param>
    /// <param name="newPinType">The new resource id of the type of the pin.</param>
    /// <param name="newHelpText">The new help text that describes the entity.</param>    
    /// <param name="isInputPin">Determines whether the pin is an input or an output pin.</param>
    public static void ModifyExposedPin(Entity entity, string pinName, string newPinName, string newDisplayName, ResourceID newPinType, string newHelpText, bool isInputPin)
    {
      Command command = new ModifyExposedPinCommand("Modify exposed pin", entity, pinName, newPinName, newDisplayName, newPinType, newHelpText, isInputPin);
      CommandManager.ExecuteCommand(command);
    }

    /// <summary>
    /// Adds an exposed direct emanating entity (entity does not exist yet).
    /// </summary>
    /// <param name="compositeEntity">The composite entity that is to get a new exposed entity.</param>
    /// <param name="sExposedName">The name of the entity/interface that is to be exposed.</param>
    /// <param name="sDisplayName">The human-readable name of the entity/interface.</param>
    /// <param name="sUpheldContract">The contract string that identifies the entity/interface contract that is to be upheld.</param>
    /// <param name="sHelpText">The help text that describes the entity.</param>    
    public static void AddExposedEntity(Entity compositeEntity, string sExposedName, string sDisplayName, string sUpheldContract, string sHelpText)
    {
      Command command = new AddExposedEntityCommand("Add exposed entity", compositeEntity, sExposedName, sDisplayName, sUpheldContract, sHelpText);
      CommandManager.ExecuteCommand(command);
    }

    /// <summary>
    /// Exposes a pin of a contained entity to the composite entity.
    /// Also creates a connection to a pin in a contained entity.
    /// </summary>
    /// <param name="entity">The entity that is to get a new exposed pin.</param>
    /// <param name="pinName">The name of the pin.</param>
    /// <param name="isInputPin">Determines whether the pin is an input or an output pin.</param>    
    /// <param name="exposedName">The name of the pin to which the new pin is exposed at.</param>
    /// <param name="displayName">The name to be exposed at the entity upwards.</param>
    /// <param name="helpText">The help text that describes the entity.</param>    
    public static void ExposePinOrAddConnectionToParent(Entity entity, string pinName, bool isInputPin, string exposedName, string displayName, string helpText)
    {
      ResourceID pinTypeResource;
      CommandManager.BeginCommand("Expose Pin or Add Connection to Parent");
      // The pin is added only when the parent has no pin of that name, so several inner pins can
      // share one exposed pin.
      if ((isInputPin ? entity.Parent.InputPinInfos : entity.Parent.OutputPinInfos).All(pi => pi.Name != exposedName))
      {
        var pinInfos = isInputPin ? entity.InputPinInfos : entity.OutputPinInfos;
        pinTypeResource = pinInfos.GetValue(p => p.Name == pinName).DataTypeID;
        AddExposedPin(entity.Parent, exposedName, displayName, helpText, pinTypeResource, isInputPin);
      }
      if (isInputPin)
        AddConnection(entity.Parent, exposedName, entity, pinName);
      else
        AddConnection(entity, pinName, entity.Parent, exposedName);
      CommandManager.EndCommand();
    }

    /// <summary>
    /// Removes an exposed entity.
    /// </summary>
    /// <param name="compositeEntity">The entity that shows the entity/interface as exposed.</param>
    /// <param name="sExposedName">The name that the entity/interface has been exposed at.</param>
    public static void RemoveExposedEntity(Entity compositeEntity, string sExposedName)
    {
      Command command = new RemoveExposedEntityCommand("Remove exposed entity", compositeEntity, sExposedName);
      CommandManager.ExecuteCommand(command);
    }

    /// <summary>
    /// Modifies an exposed entity/interface.
    /// </summary>
    /// <param name="compositeEntity">The entity that holds the pin.</param>
    /// <param name="sExposedName">The name of the entity/interface exposing.</param>
    /// <param name="sNewExposedName">The new name of the entity/interface exposing.</param>
    /// <param name="sNewDisplayName">The new name of the entity/interface exposed.</param>
    /// <param name="sNewUpheldContract">The new contract string that identifies the entity/interface contract that is to be upheld.</param>
    /// <param name="sNewHelpText">The new help text that describes the entity.</param>    
    public static void ModifyExposedEntity(Entity compositeEntity, string sExposedName, string sNewExposedName, string sNewDisplayName, string sNewUpheldContract, string sNewHelpText)
    {
      Command command = new ModifyExposedEntityCommand("Modify exposed entity", compositeEntity, sExposedName, sNewExposedName, sNewDisplayName, sNewUpheldContract, sNewHelpText);
      CommandManager.ExecuteCommand(command);
    }

    /// <summary>
    /// Sets value in a composite entity's ExposedEntities.
    /// </summary>
    /// <param name="parentEntity">The composite entity in which to set the value</param>
    /// <param name="sOuterExposingName">The name of the exposing in the UI</param>
    /// <param name="value">The value. An empty reference removes the exposing effectively.</param>
    public static void SetExposedEntity(Entity parentEntity, string sOuterExposingName, EntityReference value)
    {
      Command command = CreateSetExposedEntityCommand(parentEntity, sOuterExposingName, value);
      CommandManager.ExecuteCommand(command);
    }

    /// <summary>
    /// Removes an exposed property from an entity.
    /// </summary>
    /// <param name="composite">The composite that should no longer expose the property.</param>
    /// <param name="propertyName">The name of the exposed property.</param>
    public static void RemoveExposedProperty(Entity composite, string propertyName)
    {
      Command command = new RemoveExposedPropertyCommand("Remove exposed property", composite, propertyName);
      CommandManager.ExecuteCommand(command);
    }

    /// <summary>
    /// Adds a new exposed property description to an entity.
    /// </summary>
    /// <param name="composite">The composite that should expose a new property.</param>
    /// <param name="newInfo">The <see cref="ExposedPropertyInfo"/> descriptor for the new exposed property.</param>
    public static void AddExposedProperty(Entity composite, ExposedPropertyInfo newInfo)
    {
      Command command = CreateAddExposedPropertyCommand(composite, newInfo);
      CommandManager.ExecuteCommand(command);
    }

    /// <summary>
    /// Changes an exposed property on an entity.
    /// </summary>
    /// <param name="entity">The entity whose property description is to be modified.</param>
    /// <param name="propertyName">The name of the property that is to be modified.</param>
    /// <param name="newInfo">The <see cref="ExposedPropertyInfo"/> descriptor that is to replace the old descriptor.</param>
    public static void ModifyExposedProperty(Entity entity, string propertyName, ExposedPropertyInfo newInfo)
    {
      Command command = new ModifyExposedPropertyCommand("Modify exposed property", entity, propertyName, newInfo);
      CommandManager.ExecuteCommand(command);
    }

    /// <summary>
    /// Adds a property alias to a composite entity's exposed properties.
    /// </summary>
    /// <param name="composite">The composite that should get the new alias.</param>
    /// <param name="aliasName">The name of the new alias. Other entities can use this to connect to the property.</param>
    /// <param name="propertyReference">The property reference whose value should be exposed under the specified alias.</param>
    public static void AddExposedPropertyAlias(Entity composite, string aliasName, PropertyReference propertyReference)
    {
      Command command = CreateAddExposedPropertyAliasCommand(composite, aliasName, propertyReference);
      CommandManager.ExecuteCommand(command);
    }

    /// <summary>
    /// Exposes a property of a contained entity to the composite entity.
    /// Also creates a connection to a property in a contained entity.
    /// </summary>
    /// <param name="entity">The entity that possibly is to get a new exposed property.</param>
    /// <param name="propertyName">The name of the property.</param>
    /// <param name="exposedName">The name of the property to which the new property is exposed.</param>
    /// <param name="displayName">The name to be exposed upwards.</param>
    /// <param name="helpText">The help text that describes the property.</param>    
    public static void ExposePropertyOrAddAliasToParent(Entity entity, string propertyName, string exposedName, string displayName, string helpText)
    {
      // The exposed name must not clash with a property declared on the parent's own type.
      G2Debug.Assert(!entity.Parent.EntityType.HasPropertyInfo(exposedName));
      
      // The exposed property is created only once; later calls just add another alias to it.
      if (entity.Parent.EntityData.ExposedPropertyInfos.All(pi => pi.Name != exposedName))
      {
        AddExposedProperty(entity.Parent, new ExposedPropertyInfo(exposedName, displayName, helpText));
      }
      AddExposedPropertyAlias(entity.Parent, exposedName, new PropertyReference(entity.ID, propertyName));
    }

    /// <summary>
    /// Removes a property alias from a composite entity's exposed properties.
    /// </summary>
    /// <param name="composite">The composite that should get the new alias.</param>
    /// <param name="aliasName">The name of the new alias. Other entities can use this to connect to the property.</param>
    /// <param name="propertyReference">The property reference whose value should be exposed under the specified alias.</param>
    public static void RemoveExposedPropertyAlias(Entity composite, string aliasName, PropertyReference propertyReference)
    {
      Command command = CreateAddExposedPropertyAliasCommand(composite, aliasName, propertyReference).Reverse("Remove exposed property alias");
      CommandManager.ExecuteCommand(command);
    }

    /// <summary>
    /// Adds an exposed interface to a composite entity.
    /// </summary>
    /// <param name="composite">The composite that should get the new exposed interface.</param>
    /// <param name="interfaceName">The name that the entity's interface is to be named. Usually, this is the the the interface name.</param>
    /// <param name="entity">The entity whose interface should be exposed.</param>    
    public static void AddExposedInterface(Entity composite, string interfaceName, Entity entity)
    {
      // The entity reference is read when the command executes, not when it is built.
      Command command = new DelegateCommand("Add Exposed Interface", () => { composite.EntityData.AddExposedInterface(interfaceName, entity.Ref); }, () => { composite.EntityData.RemoveExposedInterface(interfaceName); });
      CommandManager.ExecuteCommand(command);
    }

    /// <summary>
    /// Removes an exposed interface from a composite entity.
    /// </summary>
    /// <param name="composite">The composite that should lose the exposed interface.</param>
    /// <param name="interfaceName">The name that the entity's interface is exposed as. Usually, this is the interface name.</param>
    public static void RemoveExposedInterface(Entity composite, string interfaceName)
    {
      // The current reference is captured before removal so undo can add it back; an unknown name
      // fails here, before any command.
      var entityRef = composite.EntityData.ExposedInterfaces[interfaceName];
      Command command = new DelegateCommand("Remove Exposed Interface", () => { composite.EntityData.RemoveExposedInterface(interfaceName); }, () => { composite.EntityData.AddExposedInterface(interfaceName, entityRef); });
      CommandManager.ExecuteCommand(command);
    }

    /// <summary>
    /// Lets a set of entities show in the graph view if they are not already there.
    /// Scene is a no-op.
    /// </summary>
    public static void ShowInGraph(IEnumerable<Entity> entities)
    {
      // Only entities not shown yet are included, so undo hides only those this command showed.
      var entityList = entities.Where(entity => !entity.ShownInGraph).ToList();
      if (entityList.Count == 0)
        return;
      // Every entity is assumed to share the scene of the first.
      var scene = entityList[0].Scene;
      if (scene == null) // API methods called for scene alone.
        return;
      Command command = new DelegateCommand(
        "Show entities in graph view",
        () => scene.ShowEntitiesInGraph(entityList),
        () => scene.RemoveEntitiesFromGraph(entityList));
      CommandManager.ExecuteCommand(command);
    }

    /// <summary>
    /// Removes a set of entities from the graph view.
    /// Scene is a no-op.
    /// </summary>
    public static void RemoveFromGraph(IEnumerable<Entity> entities)
    {
      var entityList = entities.Where(entity => entity.ShownInGraph).ToList();
      if (entityList.Count == 0)
        return;
      var scene = entityList[0].Scene;
      if (scene == null) // API methods called for scene alone.
          return;
      using (var composite = new CompositeCommandScope("Remove entities from Graph View"))
      {
        // Connections are removed first, within the same scope, so undo restores them with the
        // graph entries.
        var disconnect = new DisconnectEntitiesCommand("Disconnect entities", scene, entityList, false, true, true);
        CommandManager.ExecuteCommand(disconnect);
        disconnect.ClearEntityReferences();
        var removeFromScene = new DelegateCommand(
          "Remove entities",
          () => scene.RemoveEntitiesFromGraph(entityList),
          () => scene.ShowEntitiesInGraph(entityList));
        CommandManager.ExecuteCommand(removeFromScene);

        // Without Commit the scope does not keep the grouped commands on dispose.
        composite.Commit();
      }
    }

    /// <summary>
    /// Sets the editor-hidden state
    /// </summary>
    public static void SetEditorHiddenState(IEnumerable<Entity> entities, bool bState)
    {
      var listOfEntity = new List<Entity>(entities);
      if (listOfEntity.Count == 0)
        return;

      var scene = listOfEntity[0].Scene;
      // The scene itself is never hidden, frozen or toggled.
      listOfEntity.Remove(scene);

      // The old state of each entity is stored by position, in step with listOfEntity, so undo
      // restores each one.
      var oldStateList = new List<bool>(listOfEntity.Count);
      oldStateList.AddRange(listOfEntity.Select(e => e.IsHidden));
      Command command = new DelegateCommand(
        "Hide/Unhide entities",
        () => scene.SetEditorHiddenState(listOfEntity, bState),
        () => scene.SetEditorHiddenState(listOfEntity, oldStateList));
      CommandManager.ExecuteCommand(command);
    }

    /// <summary>
    /// Toggles the hide state of the given entities
    /// </summary>
    public static void ToggleEditorHiddenState(IEnumerable<Entity> entities)
    {
      var listOfEntity = new List<Entity>(entities);
      if (listOfEntity.Count == 0)
        return;

      var scene = listOfEntity[0].Scene;
      listOfEntity.Remove(scene);

      Command command = new DelegateCommand(
        "Toggle Hide state of entities",
        () => scene.ToggleEditorHiddenState(listOfEntity),
        () => scene.ToggleEditorHiddenState(listOfEntity));
      CommandManager.ExecuteCommand(command);
    }

    /// <summary>
    /// Sets the editor frozen state
    /// </summary>
    public static void SetEditorFrozenState(IEnumerable<Entity> entities, bool bState)
    {
      var listOfEntity = new List<Entity>(entities);
      if (listOfEntity.Count == 0)
        return;

      var scene = listOfEntity[0].Scene;
      listOfEntity.Remove(scene);

      var oldStateList = new List<bool>(listOfEntity.Count);
      oldStateList.AddRange(listOfEntity.Select(e => e.FrozenState));

      // Selection is captured because freezing can change it; undo restores it with the old
      // states.
      var restoreSelection = new List<Entity>(SelectionManager.Instance.GetMainSelection<Entity>());

      Command command = new DelegateCommand(
        "Freeze/Unfreeze entities",
        () => scene.SetEditorFrozenState(listOfEntity, bState),
        () => scene.SetEditorFrozenState(listOfEntity, oldStateList, restoreSelection));

      CommandManager.ExecuteCommand(command);
    }

    /// <summary>
    /// Switch the frozen state.
    /// </summary>
    /// <param name="entities"></param>
    /// <remarks>
    /// There are issues with this method:
    ///  1. It does NOT adjust selection. This can lead to inconsistent behaviour, because you can switch between "frozen" and "non frozen" objects without visual feedback.
    ///  2. It does NOT check if entity can actually freeze, which it cannot do if it's not a spatial bui entity..
    /// </remarks>
    public static void SwitchEditorFrozenState(IEnumerable<Entity> entities)
    {
      var listOfEntity = new List<Entity>(entities);
      if (listOfEntity.Count == 0)
        return;

      var scene = listOfEntity[0].Scene;
      listOfEntity.Remove(scene);

      var oldStateList = new List<bool>(listOfEntity.Count);
      oldStateList.AddRange(listOfEntity.Select(e => e.FrozenState));

      var restoreSelection = new List<Entity>(SelectionManager.Instance.GetMainSelection<Entity>());

      Command command = new DelegateCommand(
        "Freeze/Unfreeze entities",
        () => scene.SwitchEditorFrozenState(listOfEntity),
        () => scene.SetEditorFrozenState(listOfEntity, oldStateList, restoreSelection));

      CommandManager.ExecuteCommand(command);
    }
    #endregion

    #region Helper methods

    private struct SExposedEntityInfo
    {
      public Entity Parent;
      public Entity ExposedEntity;
      public string ExposeName;
    }

    private static void CalculateNewTransforms(Entity entity, Entity newParent, Dictionary<Entity, Matrix43> oldTransforms, Dictionary<Entity, Matrix43> newTransforms)
    {
      if (entity.IsSpatial)
      {
        // Only spatial entities without an explicit transform parent get new matrices; the others
        // keep theirs.
        if (entity.ExplicitTransformParent == null)
        {
          Matrix43 transform = entity.GetObjectToParentMatrix();
          Matrix43 newTransform = entity.GetNewObjectToParentMatrix(newParent);
          // Near-equal matrices are skipped, so an unchanged entity adds no transform set.
          if (!transform.VeryCloseTo(newTransform))
          {
            oldTransforms.Add(entity, transform);
            newTransforms.Add(entity, newTransform);
          }
        }
      }
      else
      {
        // A non-spatial entity has no transform of its own, so its spatial descendants are
        // adjusted instead.
        foreach (Entity child in entity.Children)
          CalculateNewTransforms(child, newParent, oldTransforms, newTransforms);
      }
    }

    private static DelegateCommand CreateRenameEntityCommand(Entity entity, string newName)
    {
      // The old name is read when the command is built, not when it runs.
      var oldName = entity.Name;
      return new DelegateCommand(
        "Rename entity",
        () => { entity.Name = newName; },
        () => { entity.Name = oldName; });
    }

    private static DelegateCommand CreateSelectEntitiesCommand(IEnumerable<Entity> entities)
    {
      // Copied because the selection manager's list changes on the next set.
      var restoreSelection = new List<Entity>(SelectionManager.Instance.GetMainSelection<Entity>()); // Make a copy.
      return new DelegateCommand(
        "Select entities",
        () => { SelectionManager.Instance.SetMainSelection(entities); },
        () => { SelectionManager.Instance.SetMainSelection(restoreSelection); });
    }

    private static DelegateCommand CreateSetContextEntityCommand(Entity compositeEntity)
    {
      var restoreCompositeEntity = compositeEntity.Scene.ContextEntity;
      return new DelegateCommand(
        "Set context entity",
        () => { compositeEntity.Scene.ContextEntity = compositeEntity; },
        () => { compositeEntity.Scene.ContextEntity = restoreCompositeEntity; });
    }

    private static Command CreateSetEntityAttributeOverridesCommand(string commandDescription, Entity entity, MultiMap<string, string> attributeOverrides)
    {
      // The map held now is kept for undo; if SetAttributeOverrides changes that same instance,
      // undo will not get the old values back.
      MultiMap<string, string> oldAttributeOverrides = entity.EntityData.AttributeOverrides;
      return new DelegateCommand(
        commandDescription,
        () => entity.EntityData.SetAttributeOverrides(attributeOverrides),
        () => entity.EntityData.SetAttributeOverrides(oldAttributeOverrides));
    }

    private static DelegateCommand CreateSetExtraDataCommand(string commandDescription, Entity entity, string key, object value)
    {
      object oldValue;
      // Records whether the key existed, so undo either restores the old value or removes the key.
      bool bIsSet = entity.TryGetExtraData(key, out oldValue);
      return new DelegateCommand(
        commandDescription,
        () => entity.SetExtraData(key, value),
        () => { if (bIsSet)
                   entity.SetExtraData(key, oldValue);
                else entity.RemoveExtraData(key);
              });
    }

    private static DelegateCommand CreateClearExtraDataCommand(string commandDescription, Entity entity, string key)
    {
      object oldValue;
      bool bIsSet = entity.TryGetExtraData(key, out oldValue);
      return new DelegateCommand(
        commandDescription,
        () => entity.RemoveExtraData(key),
        () => { if (bIsSet)
                    entity.SetExtraData(key, oldValue);
                else entity.RemoveExtraData(key);
              });
    }

    private static DelegateCommand CreateAddConnectionCommand(Entity sourceEntity, string sourcePin, Entity destinationEntity, string destinationPin)
    {
      // Resolved once when built; null means no direct parent-child relation.
      Entity compositeEntity = GetEntityForStoringPinConnection(sourceEntity, destinationEntity);
      return new DelegateCommand(
        "Create connection",
        () => compositeEntity.AddPinConnection(sourceEntity.ID, sourcePin, destinationEntity.ID, destinationPin),
        () => compositeEntity.RemovePinConnection(sourceEntity.ID, sourcePin, destinationEntity.ID, destinationPin));
    }

    private static DelegateCommand CreateCreatePropertyOverrideCommand(BrickFile brick, Entity entity, string propertyName)
    {
      return new DelegateCommand(
        "Create property override",
        () => brick.CreatePropertyOverride(entity, propertyName),
        () => brick.RemovePropertyOverride(entity, propertyName));
    }

    private static DelegateCommand CreateRemovePropertyOverrideCommand(BrickFile brick, Entity entity, string propertyName)
    {
      // The value is saved so undo re-creates the override with it; with no override present this
      // lookup fails before any command.
      var oldValue = brick.PropertyOverrides[entity.ID, propertyName].PropertyValue;
      return new DelegateCommand(
        "Remove property override",
        () => brick.RemovePropertyOverride(entity, propertyName),
        () =>
        {
          var reCreatedOverride = brick.CreatePropertyOverride(entity, propertyName);
          brick.SetPropertyOverrideValue(entity, reCreatedOverride, oldValue);
        });
    }

    private static DelegateCommand CreateOverrideDeleteEntityCommand(BrickFile brick, IEnumerable<Entity> entities_)
    {
      // Copied so execute and undo keep using the same entities even when the source is a live
      // adapter.
      var entities = entities_.ToList(); // Force to copy not copy by ref, important for dynamic EnumerableAdapter
      return new DelegateCommand(
        "Override-delete entities",
        () => brick.AddOverrideDeletes(entities),
        () => brick.RemoveOverrideDeletes(entities));
    }

    private static DelegateCommand CreateOverrideDeleteRestoreEntityCommand(IEnumerable<Entity> entities)
    {
      //Find Bricks containing override delete and add them to the dictionary with entities as value lists
      var brickOverrideDeleteMap = new MultiMap<BrickFile, Entity>();
      foreach (var entity in entities)
      {
        // Each entity is grouped under every brick that override-deletes it, so one command
        // restores them all and undo deletes them again.
        foreach (var brick in entity.Scene.FindOverrideDeletingBricks(entity))
        {
          brickOverrideDeleteMap.Add(brick, entity);
        }
      }
      return new DelegateCommand(
        "Override-delete entities",
        () => { foreach (var pair in brickOverrideDeleteMap.Groups) pair.Key.RemoveOverrideDeletes(pair.Value); },
        () => { foreach (var pair in brickOverrideDeleteMap.Groups) pair.Key.AddOverrideDeletes(pair.Value); });
    }

    private static Entity GetEntityForStoringPinConnection(Entity sourceEntity, Entity destinationEntity)
    {
      // Sibling connections belong to their shared parent; a connection between parent and child
      // belongs to the parent. Example: child A to its parent P is stored in P.
      if (sourceEntity.Parent == destinationEntity.Parent)
        return sourceEntity.Parent; // Case 1: SourceEntity and DestinationEntity have the same parent.
      if (destinationEntity == sourceEntity.Parent)
        return destinationEntity; // Case 2: DestinatinEntity equals the parent of SourceEntity.
      if (sourceEntity == destinationEntity.Parent)
        return sourceEntity; // Case 3: SourceEntity equals the parent of DestinationEntity.
      return null; // Case 4: No direct parent-child relation.
    }

    private static DelegateCommand CreateAddExposedPropertyCommand(Entity composite, ExposedPropertyInfo newInfo)
    {
      return new DelegateCommand(
        "Create exposed property",
        () => composite.EntityData.AddExposedProperty(newInfo),
        () => composite.EntityData.RemoveExposedProperty(newInfo.Name));
    }

    private static DelegateCommand CreateAddExposedPropertyAliasCommand(Entity composite, string aliasName, PropertyReference propertyReference)
    {
      return new DelegateCommand(
        "Add exposed property alias",
        () => composite.EntityData.AddPropertyAlias(aliasName, propertyReference.PropertyReferenceData),
        () => composite.EntityData.RemovePropertyAlias(aliasName, propertyReference.PropertyReferenceData));
    }

    private static DelegateCommand CreateSetExposedEntityCommand(Entity compositeEntity, string exposedEntityName, EntityReference newValue)
    {
      // An empty reference is allowed and removes the exposing; only null is rejected.
      G2Debug.Assert(newValue != null, string.Format("Invalid input '{0}'.", newValue));
      EntityReference oldValue = compositeEntity.EntityData.GetExposedEntity(exposedEntityName);
      return new DelegateCommand(
        "Set exposed entity",
        () => { compositeEntity.EntityData.SetExposedEntity(exposedEntityName, newValue); },
        () => { compositeEntity.EntityData.SetExposedEntity(exposedEntityName, oldValue); });
    }

    private static DelegateCommand CreateSetPropertyEditorTypeCommand(Entity entity, string propertyName, ResourceID editorTypeID)
    {
      var oldEditorTypeID = entity.GetPropertyEditorType(propertyName);
      return new DelegateCommand(
        "Set Editor Type Override",
        () => entity.SetPropertyEditorType(propertyName, editorTypeID),
        () => entity.SetPropertyEditorType(propertyName, oldEditorTypeID));
    }

    /// <summary>
    /// Runs only when every child is a SetPropertiesCommand or a composite made only of them;
    /// nested composites are flattened first, so the scan below sees one flat list.
    /// </summary>
    private static void OptimizeSetPropertyCommands(CompositeCommand command)
    {
      if (ContainsOnlySetPropertyCommands(command.Commands))
      {
        var compositesInCommand = command.Commands.Where(cmd => cmd is CompositeCommand).Cast<CompositeCommand>().ToList();
        foreach (var composite in compositesInCommand)
          command.Flatten(composite);

        // Cast is valid only because the check above held and the flattening removed every
        // composite.
        var spcommands = command.Commands.Cast<SetPropertiesCommand>().ToList();
        // Drops a command when a later one targets the same entities and properties, keeping the
        // last. Example: three sets of one property on one entity shrink to the third; undo then
        // restores the value captured by that last command.
        for (int i = 0; i + 1 < spcommands.Count; ++i)
          if (spcommands.FindIndex(i + 1, cmd => MatchingSetPropertyCommands(cmd, spcommands[i])) > i)
            command.RemoveCommand(spcommands[i]);
      }
    }

    private static bool MatchingSetPropertyCommands(SetPropertiesCommand cmd1, Command cmd2)
    {
      var spcmd2 = cmd2 as SetPropertiesCommand;
      return spcmd2 != null && spcmd2.HasSameTargetsAs(cmd1);
    }

    private static bool ContainsOnlySetPropertyCommands(IEnumerable<Command> commands)
    {
      return commands.All(cmd => (cmd is SetPropertiesCommand) ||
                                 (cmd is CompositeCommand && ((CompositeCommand)cmd).Commands.All(cmd2 => cmd2 is SetPropertiesCommand)));
    }

    /// <summary>
    /// Removes scene from a list of entities and outputs a warning if it is present
    /// </summary>
    private static IEnumerable<Entity> FilterOutSceneEntity(IEnumerable<Entity> entities)
    {
      var ret = new List<Entity>();

      foreach(var i in entities)
      {
        var isScene = i is Scene;
        if (isScene)
        {
          // A warning is shown for each scene entry; the other entities are still passed on.
          Dialog.ShowWarning("An attempt to select the scene was ignored. The scene may not be selected.");
        }
        else
        {
          ret.Add(i);
        }
      }

      return ret;
    }

    #endregion

  }
}
