using System.Collections.Generic;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Base.Model.EntityDataAccess
{
  /// <summary>
  /// Registry of accessors keyed by their Name, so tools can reach any section of an entity through
  /// one FieldKey.
  /// </summary>
  public sealed class EntityDataAccessorManager : Singleton<EntityDataAccessorManager>
  {
    readonly Dictionary<string, IEntityDataAccessor> accessors = new Dictionary<string, IEntityDataAccessor>();

    /// <summary>
    /// Names must be unique, so adding another accessor here with a name already in the list trips
    /// the assert in RegisterAccessor. The aspects accessor is not registered.
    /// </summary>
    private EntityDataAccessorManager()
    {
      RegisterAccessor(EntityDataExposedEntitiesAccessor.Instance);
      RegisterAccessor(EntityDataExposedEntityInfosAccessor.Instance);
      RegisterAccessor(EntityDataExposedInputPinsAccessor.Instance);
      RegisterAccessor(EntityDataExposedInterfacesAccessor.Instance);
      RegisterAccessor(EntityDataExposedOutputPinsAccessor.Instance);
      RegisterAccessor(EntityDataExposedPropertiesAccessor.Instance);
      RegisterAccessor(EntityDataParentAccessor.Instance);
      RegisterAccessor(EntityDataPinConnectionsAccessor.Instance);
      RegisterAccessor(EntityDataPropertyAliasesAccessor.Instance);
      RegisterAccessor(EntityDataNameAccessor.Instance);
      RegisterAccessor(EntityDataTypeAccessor.Instance);
      RegisterAccessor(EntityDataAttributeOverridesAccessor.Instance);
      RegisterAccessor(EntityDataExtraDataAccessor.Instance);
      RegisterAccessor(EntityDataPropertiesAccessor.Instance);
    }

    public void RegisterAccessor(IEntityDataAccessor accessor)
    {
      // Dictionary.Add would throw on a duplicate name anyway; the assert only reports it earlier
      // with the name.
      G2Debug.Assert(!accessors.ContainsKey(accessor.Name),
        "IEntityDataAccessor with name" + accessor.Name + " already exists.");
      accessors.Add(accessor.Name, accessor);
    }

    /// <summary>
    /// Tries to get the EntityDataAccessor by name
    /// </summary>
    public bool TryGetAccessor(string name, out IEntityDataAccessor accessor)
    {
      return accessors.TryGetValue(name, out accessor);
    }

    /// <summary>
    /// Returns the accessor by name. Will throw an exception, if the name doesn't exist
    /// </summary>
    public IEntityDataAccessor GetAccessor(string name)
    {
      // Throws KeyNotFoundException for an unknown name; use TryGetAccessor when the name may be
      // absent.
      return accessors[name];
    }

    public IEnumerable<IEntityDataAccessor> Accessors
    {
      get { return accessors.Values; }
    }

    /// <summary>
    ///   Gets a field value from an FieldKey
    /// </summary>
    /// <param name="entityData">The EntityData to get the field value from.</param>
    /// <param name="field">
    ///   The FieldKey that identifies the field we want to read (e.g. value="(Properties).Speed").
    /// </param>
    /// <returns> The actual value of the property you want to read.</returns>
    public object GetFieldValue(EntityData entityData, FieldKey field)
    {
      // The accessor name picks the section and the field name picks the entry, e.g.
      // "(Properties).Speed" reads "Speed" through the "(Properties)" accessor.
      var editablePropertiesAccessor = GetAccessor(field.AccessorName);
      return editablePropertiesAccessor.GetValue(entityData, field.FieldName.Name);
    }
  }
}
