/*
 * Keeps a registry of entity accessors keyed by their Name, so callers can look one up by name or
 * enumerate them all. The private constructor registers the six built-in accessors, and
 * RegisterAccessor can add more afterwards.
 */
using System.Collections.Generic;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Editor.EntityAccess
{
  public sealed class EntityAccessorManager : Singleton<EntityAccessorManager>
  {
    private readonly Dictionary<string, IEntityAccessor> accessors = new Dictionary<string, IEntityAccessor>();

    private EntityAccessorManager()
    {
      this.RegisterAccessor(EntityNameAccessor.Instance);
      this.RegisterAccessor(EntityTypeAccessor.Instance);
      this.RegisterAccessor(EntityAspectsAccessor.Instance);
      this.RegisterAccessor(EntityAttributesAccessor.Instance);
      this.RegisterAccessor(EntityFileAccessor.Instance);
      this.RegisterAccessor(EntityPropertiesAccessor.Instance);
    }

    public void RegisterAccessor(IEntityAccessor accessor)
    {
      // Names must be unique: the assertion reports a duplicate, and Dictionary.Add would throw
      // ArgumentException for it anyway. Lookups by name are case-sensitive.
      G2Debug.Assert(!this.accessors.ContainsKey(accessor.Name), "IEntityAccessor with name" + accessor.Name + " already exists.");
      this.accessors.Add(accessor.Name, accessor);
    }

    public bool TryGetAccessor(string name, out IEntityAccessor accessor)
    {
      return this.accessors.TryGetValue(name, out accessor);
    }

    public IEnumerable<IEntityAccessor> Accessors
    {
      get { return this.accessors.Values; }
    }
  }
}
