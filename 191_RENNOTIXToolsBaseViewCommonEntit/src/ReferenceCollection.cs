/*
 * Keeps, for each referring entity, a working list of entity references for one named property,
 * and shows the first list in a ListView. Edits (add, remove, reorder, dedupe, reset) apply to
 * every entity's list at once. SetProperty then checks reference constraints, writes every list
 * back inside one "Set References" command, reads the stored values back and rebuilds the view.
 * Lists that differ between entities are cleared, both at construction and after a read-back, so
 * one view row stands for the same element in every list. A per-entity snapshot taken when an
 * entity is added supports ResetReferences.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Tools.UserDialog;
using RENNOTIX.ToolsBase.Controls;
using PropertyInfo = RENNOTIX.Tools.TypeSystem.PropertyInfo;
using RENNOTIX.ToolsBase.Model.EntityPropertyGrid;

namespace RENNOTIX.ToolsBase.View.CommonEntityPropertyEditors
{
  internal class ReferenceCollection
  {
    private readonly string propertyName;
    private readonly Scene scene;
    private readonly IEnumerable<Entity> referringEntities;
    private readonly ListView targetView;

    /// <summary>
    /// Working lists keyed by referring entity; every edit method changes all of them the same way
    /// so their indices stay aligned.
    /// </summary>
    private readonly Dictionary<Entity, List<EntityReference>> references = new Dictionary<Entity, List<EntityReference>>();
    /// <summary>
    /// Copies taken when an entity is first registered; only ResetReferences reads them.
    /// </summary>
    private readonly Dictionary<Entity, List<EntityReference>> originalReferences = new Dictionary<Entity, List<EntityReference>>();

    /// <summary>
    /// Set only while SetProperty writes property values, and reported through UpdatingValue.
    /// </summary>
    private readonly ScopeFlag updatingValue = new ScopeFlag();

    /// <summary>
    /// When true, CanBeAdded refuses references already in every list, and UpdateListItem marks
    /// repeated rows as duplicates.
    /// </summary>
    private bool isUnique;
    /// <summary>
    /// referringEntities is kept as the given sequence and enumerated again on every use, so its
    /// contents are read live.
    /// </summary>
    public ReferenceCollection(Scene scene, string propertyName, IEnumerable<Entity> referringEntities, Dictionary<Entity, List<EntityReference>> entityPropertyDictionary, ListView targetView)
    {
      this.propertyName = propertyName;
      this.scene = scene;
      this.targetView = targetView;
      this.referringEntities = referringEntities;

      SetTargetEntityCollections(entityPropertyDictionary);
    }

    public void AddTargetEntityCollection(Entity entity, List<EntityReference> erefs)
    {
      // An entity already registered is ignored, so its working list and snapshot are not
      // replaced; the view is rebuilt either way.
      if (!references.ContainsKey(entity))
      {
        // The passed list becomes the working list itself, so later edits here also change the
        // caller's list.
        references.Add(entity, erefs);
        // The snapshot is a copy, as in the constructor, so edits to the working list leave it
        // intact.
        originalReferences.Add(entity, erefs.ToList());
      }
      BuildList();
    }

    /// <summary>
    /// Replaces only the working list: the snapshot is untouched and nothing is written to the
    /// entity until SetProperty runs.
    /// </summary>
    public void ReplaceReferences(Entity entity, IEnumerable<EntityReference> erefs)
    {
      references[entity] = erefs.ToList();
      BuildList();
    }

    public bool IsValidForUpdatedReferenceList(Entity entity, IEnumerable<EntityReference> erefs)
    {
      // Compares against the list of whichever entry comes first in the dictionary, and First
      // throws when no entity is registered.
      return erefs.SequenceEqual(references.First().Value);
    }

    public void RemoveTargetEntityCollection(Entity entity)
    {
      if (references.ContainsKey(entity))
      {
        references.Remove(entity);
        originalReferences.Remove(entity);
      }

      BuildList();
    }

    public bool AddReference(EntityReference entityReference)
    {
      return AddReferences(new[] { entityReference });
    }

    public bool AddReferences(IEnumerable<EntityReference> entityReferences)
    {
      // Where is lazy, so CanBeAdded runs during the loop below, after earlier items have been
      // added; with IsUnique on, input [A, A] adds A once and rejects the second A.
      IEnumerable<EntityReference> eRefs = entityReferences.Where(CanBeAdded);
      // A single-reference property holds one reference, so nothing is added once any list is
      // non-empty, and only the first acceptable reference is taken.
      if (IsSingleReference)
      {
        if (HasReferences)
          return false;
        eRefs = eRefs.Take(1).ToArray();
      }

      bool retVal = false;

      foreach (EntityReference entityReference in eRefs)
      {
        var currentReference = entityReference;
        foreach (var erefs in references.Values)
        {
          erefs.Add(currentReference);
        }
        retVal = true;
      }

      // SetProperty runs only if something was added; a refused constraint or modifiability check
      // also yields false.
      retVal = retVal && SetProperty();

      return retVal;
    }

    public bool RemoveReference(EntityReference entityReference)
    {
      return RemoveReferences(new[] { entityReference });
    }

    public bool RemoveSelectedReferences()
    {
      // Each row's Tag holds the EntityReference it shows, so the selected rows map straight back
      // to references.
      var selectedEntityRefs = targetView.SelectedItems.Cast<ListViewItem>().Select(x => x.Tag).OfType<EntityReference>();

      return RemoveReferences(selectedEntityRefs);
    }

    public bool RemoveReferences(IEnumerable<EntityReference> entityReferences)
    {
      bool retVal = false;

      foreach (EntityReference entityReference in entityReferences)
      {
        var currentReference = entityReference;
        // List.Remove drops only the first match per list, so removing A from [A, B, A] leaves [B,
        // A].
        foreach (var erefs in references.Values.Where(erefs => erefs.Contains(currentReference)))
        {
          erefs.Remove(currentReference);
          retVal = true;
        }
      }

      retVal = retVal && SetProperty();

      return retVal;
    }

    public void RemoveReferences(IEnumerable<Entity> entities)
    {
      bool updated = false;

      foreach (var erefs in references.Values)
      {
        // References whose entity cannot be found in the scene are kept; only resolved entities
        // that are one of the given entities or below them are removed.
        List<EntityReference> entitiesToRemove = erefs.Select(entityRef => new { entityRef, entity = scene.FindEntity(entityRef.entityID) })
                                                      .Where(a => a.entity != null && IsUnder(a.entity, entities))
                                                      .Select(a => a.entityRef)
                                                      .ToList();

        foreach (EntityReference entityRef in entitiesToRemove)
        {
          erefs.Remove(entityRef);
          updated = true;
        }
      }

      if (updated)
      {
        // The result of SetProperty is discarded here; nothing is written when no reference was
        // removed.
        SetProperty();
      }
    }

    public bool RemoveDuplicates()
    {
      bool retVal = false;
      foreach (List<EntityReference> erefs in references.Values)
      {
        var refs = new HashSet<EntityReference>();
        // Iterating a copy allows removal while scanning; the last match is removed, which is a
        // later copy while more than one is left, so the first occurrences keep their order.
        foreach (EntityReference entityReference in erefs.ToList())
        {
          if (refs.Contains(entityReference))
          {
            erefs.RemoveAt(erefs.LastIndexOf(entityReference));
            retVal = true;
          }
          else
          {
            refs.Add(entityReference);
          }
        }
      }

      // SetProperty runs only when a duplicate was actually removed.
      if (retVal)
      {
        retVal = SetProperty();
      }

      return retVal;
    }

    public bool RemoveAllReferences()
    {
      foreach (var erefs in references.Values)
      {
        erefs.Clear();
      }

      // Writes even if the lists were already empty.
      return SetProperty();
    }

    public bool MoveUp()
    {
      bool updateProperty = false;

      var selectedIndices = targetView.SelectedIndices;
      targetView.BeginUpdate();
      // Row 0 cannot move up and is skipped. Moving a row in the view and the same index in every
      // list relies on row i showing element i of each list, which BuildList sets up.
      foreach (var moveIdx in selectedIndices.Cast<int>().Where(idx => idx > 0))
      {
        updateProperty = true;
        ListViewItem item = targetView.Items[moveIdx];
        targetView.Items.RemoveAt(moveIdx);
        targetView.Items.Insert(moveIdx - 1, item);
        // Reselects the moved item so the selection follows it.
        item.Selected = true;
        foreach (List<EntityReference> erefs in references.Values)
        {
          EntityReference entityRef = erefs[moveIdx];
          erefs.RemoveAt(moveIdx);
          erefs.Insert(moveIdx - 1, entityRef);
        }
      }
      targetView.EndUpdate();

      updateProperty = updateProperty && SetProperty();

      return updateProperty;
    }

    public bool MoveDown()
    {
      bool updateProperty = false;

      var selectedIndices = targetView.SelectedIndices;
      targetView.BeginUpdate();

      // Walks the selection from the end so a lower row moves first; with rows 0 and 1 selected in
      // [A, B, C], row 1 gives [A, C, B], then row 0 gives [C, A, B].
      for (int i = selectedIndices.Count - 1; i >= 0; i--)
      {
        int moveIdx = selectedIndices[i];
        // The last row cannot move down.
        if (moveIdx + 1 < targetView.Items.Count)
        {
          updateProperty = true;
          ListViewItem item = targetView.Items[moveIdx];
          targetView.Items.RemoveAt(moveIdx);
          targetView.Items.Insert(moveIdx + 1, item);
          item.Selected = true;
          foreach (List<EntityReference> erefs in references.Values)
          {
            EntityReference entityRef = erefs[moveIdx];
            erefs.RemoveAt(moveIdx);
            erefs.Insert(moveIdx + 1, entityRef);
          }
        }
      }

      targetView.EndUpdate();

      updateProperty = updateProperty && SetProperty();

      return updateProperty;
    }

    public void ResetReferences()
    {
      // Copies of the original lists are put back, so later edits leave the snapshot intact and a
      // second reset again returns the first state.
      foreach (var kvp in originalReferences)
      {
        references[kvp.Key] = kvp.Value.ToList();
      }

      SetProperty();
    }

    public void FitArrayListViewColumnToView()
    {
      // Sizes the single column to the header width so rows span the control.
      targetView.Columns[0].Width = ControlUtil.GetHeaderRect(targetView, targetView.ClientRectangle).Width;
    }

    /// <summary>
    /// Refreshes the text and colour of the existing rows without rebuilding them, for example
    /// after IsUnique changes duplicate marking.
    /// </summary>
    public void UpdateList()
    {
      targetView.BeginUpdate();
      foreach (ListViewItem item in targetView.Items)
      {
        UpdateListItem(item);
      }
      FitArrayListViewColumnToView();
      targetView.EndUpdate();
    }

    public bool SetProperty()
    {
      ConstraintResult result = ConstraintResult.Initialize();
      // First pass only validates: each reference that resolves in its entity's scene is checked,
      // and unresolved ones are skipped.
      foreach (var collection in references)
      {
        var entity = collection.Key;
        foreach (EntityReference entityReference in collection.Value)
        {
          Entity exposedEntity = entity.Scene.FindEntity(entityReference.entityID);
          if (exposedEntity != null)
          {
            // The result is passed in and reassigned on each call, so all checks accumulate into
            // one result.
            result = EntityConstraints.CheckEntityReferencesConstraint(collection.Key, propertyName, exposedEntity, entityReference.exposedEntity, result);
          }
        }
      }

      // If this refuses, nothing is written and false is returned; the working lists keep their
      // in-memory edits and the view is not rebuilt.
      result = EntityFileActions.TryEnsureModifiableWithDialogOnError(result);
      if (!result.IsAllowed)
      {
        return false;
      }

      CommandManager.BeginCommand("Set References");

      bool retVal;

      using (updatingValue.Set())
      {
        foreach (var collection in references)
        {
          var entity = collection.Key;
          // A property holding a single reference gets the first element, or EntityReference.Null
          // when the list is empty; a list property gets a new copy so the entity does not share
          // the working list.
          if (entity.GetPropertyValue(propertyName) is EntityReference)
          {
            CoreEntityCommands.SetProperty(entity, propertyName, collection.Value.FirstOrDefault() ?? EntityReference.Null);
          }
          else
          {
            CoreEntityCommands.SetProperty(entity, propertyName, new List<EntityReference>(collection.Value));
          }
        }
      }

      CommandManager.EndCommand();

      // Returns whether the stored values matched what was written; BuildList then shows the
      // read-back state.
      retVal = ReloadSetReferences();

      BuildList();

      return retVal;
    }

    private bool ReloadSetReferences()
    {
      bool retVal = true;
      // The keys are copied because the loop assigns into the dictionary.
      foreach (Entity key in references.Keys.ToList())
      {
        List<EntityReference> collection = CopyEntityPropertyReferences(key, propertyName);
        // A stored value that differs, for example a single-reference property given several
        // entries that keeps only one, replaces the working list.
        bool collectionsAreEqual = CollectionUtil.AreCollectionsEqual<EntityReference>(new[] { references[key], collection });

        retVal &= collectionsAreEqual;
        if (!collectionsAreEqual)
        {
          references[key] = collection;
        }
      }

      /* Collections can have different properties */
      retVal = retVal || ResetIfNotEqual(references.Values);

      return retVal;
    }

    public bool ContainsReference(EntityReference entityRef)
    {
      // True only when every list has the reference; with no entities registered, All yields true.
      return references.All(x => x.Value.Contains(entityRef));
    }

    public bool CanBeAdded(EntityReference entityRef)
    {
      if (isUnique && ContainsReference(entityRef))
        return false;

      return !IsReferenceSource(entityRef);
    }

    public bool IsReferenceSource(EntityReference entityRef)
    {
      // Refuses a reference equal to the Ref of any referring entity.
      return references.Keys.Any(x => x.Ref == entityRef);
    }

    public bool ValidateEntity(Entity entity)
    {
      return ValidateEntity(entity, "");
    }

    public bool ValidateEntity(Entity entity, string exposedEntity)
    {
      ConstraintResult result = ConstraintResult.Initialize();
      foreach (Entity entityReference in referringEntities)
      {
        EntityConstraints.CheckEntityReferencesConstraint(entityReference, propertyName, entity, exposedEntity, result);
      }

      return result.IsAllowed;
    }

    public bool Contains(Entity entity)
    {
      return referringEntities.Contains(entity);
    }

    public bool AreEntityAncestors(IEnumerable<Entity> entities)
    {
      HashSet<Entity> hashedEntities = new HashSet<Entity>(entities);

      // True if any referring entity is one of the given entities or lies below one of them.
      return referringEntities.Any(x => x.AncestorsAndSelf.Any(hashedEntities.Contains));
    }

    public bool IsPropertyValid()
    {
      PropertyInfo prop = null;
      // Uses the property info of the first referring entity that has the property.
      foreach (Entity entity in referringEntities)
      {
        if (entity.TryGetPropertyInfo(propertyName, out prop))
          break;
      }
      if (prop == null)
        return false;
      {
        Type propertyType = TypeInfoManager.GetType(prop.DataTypeID);

        // Only an exact List<EntityReference> type counts, so single-reference properties report
        // false.
        if (propertyType == null || propertyType != typeof(List<EntityReference>))
          return false;

        return true;
      }
    }

    public void UpdateUniqueConstraint()
    {
      var propInfos = referringEntities.Select(x => x.GetPropertyInfo(propertyName));
      // The constraint applies if any referring entity declares the key "Unique" in its constraint
      // text.
      IsUnique = propInfos.Any(x => x.ParsedConstraintText.ContainsKey("Unique"));
    }

    public bool IsUnique
    {
      get { return isUnique; }
      set
      {
        // The view is refreshed only on an actual change.
        if (isUnique != value)
        {
          isUnique = value;
          UpdateList();
        }
      }
    }

    public bool IsSingleReference
    {
      // True if any referring entity currently stores a single EntityReference rather than a list.
      get { return referringEntities.Select(x => x.GetPropertyValue(propertyName)).OfType<EntityReference>().Any(); }
    }

    public bool IsReadOnly
    {
      get { return !EntityConstraints.CheckChangePropertiesConstraint(referringEntities, new[] { propertyName }).IsAllowed; }
    }

    public int NumberOfEntities
    {
      get { return referringEntities.Count(); }
    }

    public bool UpdatingValue
    {
      get { return updatingValue.IsSet; }
    }

    public bool HasReferences
    {
      get
      {
        return references.Values.Any(x => x.Any());
      }
    }

    public bool HasDuplicates
    {
      get
      {
        // Checks only the first list, relying on all lists being equal; First throws when no
        // entity is registered.
        return references.Values.First().GroupBy(x => x).Any(grp => grp.Count() > 1);
      }
    }

    public static IEnumerable<Entity> GetEditableEntitiesInActiveBrick(IEnumerable<Entity> entities, string propertyName)
    {
      // Each entity is checked on its own, so one refusal leaves the others in the result.
      return entities.Where(x => EntityConstraints.CheckChangePropertiesConstraint(new[] { x }, new[] { propertyName }).IsAllowed);
    }

    public static List<EntityReference> CopyEntityPropertyReferences(Entity entity, string propertyName)
    {
      // A list value is copied; a single reference becomes a one-element list unless it is null or
      // EntityReference.Null; any other value gives an empty list.
      object value = entity.GetPropertyValue(propertyName);
      if (value is List<EntityReference>)
        return new List<EntityReference>((List<EntityReference>)value);
      else
      {
        var result = new List<EntityReference>();
        var entityReference = value as EntityReference;
        if (entityReference != null && entityReference != EntityReference.Null)
        {
          result.Add(entityReference);
        }
        return result;
      }
    }

    private static bool IsUnder(Entity child, IEnumerable<Entity> parents)
    {
      // The ReferenceEquals test matches a given entity directly, and the second test also matches
      // it when it lies below a given parent.
      return parents.Any(parent => ReferenceEquals(child, parent) || child.IsSelfOrDescendantOf(parent));
    }

    private static bool ResetIfNotEqual(IEnumerable<List<EntityReference>> referencesCollection)
    {
      var retVal = true;

      // Only the outer sequence is copied; the inner lists are the same objects, so clearing below
      // empties the caller's lists.
      var refsCollection = referencesCollection as IList<List<EntityReference>> ?? referencesCollection.ToList();
      if (!CollectionUtil.AreCollectionsEqual<EntityReference>(refsCollection))
      {
        retVal = false;
        //Clear all references
        foreach (var refCol in refsCollection)
        {
          refCol.Clear();
        }
      }

      return retVal;
    }

    private void SetTargetEntityCollections(IEnumerable<KeyValuePair<Entity, List<EntityReference>>> collections)
    {
      references.Clear();
      originalReferences.Clear();
      var collectionsList = collections.ToList();
      // The snapshot is copied before ResetIfNotEqual runs, so it keeps the original values even
      // when the incoming lists differ.
      originalReferences.AddRange(collectionsList.ToDictionary(x => x.Key,
                                                               x => x.Value.ToList()));
      // This clears the passed-in lists themselves when they differ; the working copies made next
      // are therefore empty in that case.
      ResetIfNotEqual(collectionsList.Select(x => x.Value));
      references.AddRange(collectionsList.ToDictionary(x => x.Key,
                                                       x => x.Value.ToList()));
      BuildList();
    }

    private void BuildList()
    {
      targetView.BeginUpdate();

      targetView.Items.Clear();

      // Only the first list is shown; this matches every entity only because the lists are kept
      // equal.
      List<EntityReference> firstReferenceSet = references.Values.FirstOrDefault();

      if (firstReferenceSet != null)
      {
        foreach (EntityReference entityRef in firstReferenceSet)
        {
          targetView.Items.Add(CreateListItem(entityRef));
        }
      }

      targetView.EndUpdate();
    }

    private ListViewItem CreateListItem(EntityReference entityRef)
    {
      ListViewItem item = new ListViewItem {Tag = entityRef};
      UpdateListItem(item);
      return item;
    }

    private void UpdateListItem(ListViewItem item)
    {
      var entityRef = (EntityReference)item.Tag;

      bool isInvalid = !GlobalReferenceUtilities.IsValidReference(entityRef, scene);
      bool isUnknown = !isInvalid && scene.FindEntity(entityRef) == null;
      // A row counts as a duplicate only while IsUnique is set and another row holds an equal
      // reference.
      bool isDuplicate = isUnique && !EnumerableUtil.IsSingleOrEmpty(targetView.Items.Cast<ListViewItem>().Where(otherItem => (EntityReference)otherItem.Tag == entityRef));

      string itemText = GlobalReferenceUtilities.GetReferenceAbsolutePath(entityRef, scene);
      var textColor = SystemColors.WindowText;

      if (isDuplicate)
      {
        itemText += " (Duplicate)";
        textColor = Color.DarkOrange;
      }

      // Invalid overrides the duplicate colour but keeps its text, so a duplicate invalid
      // reference reads "path (Duplicate) (Invalid)" in red; unknown is checked only for
      // references that are valid.
      if (isInvalid)
      {
        itemText += " (Invalid)";
        textColor = Color.Red;
      }
      else if (isUnknown)
      {
        itemText += " (Unknown)";
        textColor = Color.Blue;
      }

      item.Text = itemText;
      item.ForeColor = textColor;
    }
  }
}
