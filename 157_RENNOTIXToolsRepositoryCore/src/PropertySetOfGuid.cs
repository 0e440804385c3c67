/*
 * Holds an unordered set of Guids as a data-backed property that reports itself as a set. Set
 * empties the stored HashSet and delegates to Add, so both routes end in UnionWith. Add and Remove
 * change the set in place and raise the change notification on every call, whether or not
 * membership changed.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

#endregion

namespace RENNOTIX.Tools.Repository.Core
{
  // Set of Guid
  [SuppressMessage("ReSharper", "InconsistentNaming")]
  internal class PropertySetOfGuid : PropertyBase<HashSet<Guid>>, IDataBackedProperty
  {
    #region IDataBackedProperty Members

    public override bool IsSetOfValues => true;

    public object Clone()
    {
      return CloneTyped();
    }

    public IDataBackedProperty CloneTyped()
    {
      return new PropertySetOfGuid(MetaData.NameWithMetaData, value);
    }

    #endregion

    #region Public Constructors

    public PropertySetOfGuid(string name, IEnumerable<Guid> value) :
      base(name, value.ToHashSet(), PropertyType.DATA_BACKED)
    {
    }

    #endregion

    #region Public Methods

    public override Result<IEnumerable<Guid>> ValueAsSetOfGuid()
    {
      return Result.Success((IEnumerable<Guid>)value);
    }

    public override Result<IEnumerable<object>> ValueAsSet()
    {
      // Cast boxes each Guid lazily as the caller enumerates, over the live set.
      return Result.Success(value.Cast<object>());
    }

    public override VoidResult Set(IEnumerable<Guid> values)
    {
      value.Clear();
      return Add(values);
    }

    public override VoidResult Add(IEnumerable<Guid> values)
    {
      G2Debug.AssertNotNull(values);

      // Duplicates in the input, and Guids already present, collapse into one entry.
      value.UnionWith(values);
      RaiseValueChanged();

      return Result.VoidSuccess();
    }

    public override VoidResult Remove(IEnumerable<Guid> values)
    {
      G2Debug.AssertNotNull(values);

      value.ExceptWith(values);
      RaiseValueChanged();

      return Result.VoidSuccess();
    }

    #endregion
  }
}
