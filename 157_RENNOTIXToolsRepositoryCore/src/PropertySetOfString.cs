/*
 * Holds a set of strings as a data-backed property that reports itself as a set. The constructor
 * builds the HashSet with StringComparer.OrdinalIgnoreCase, and CloneTyped goes back through that
 * constructor, so clones get the same comparer. Set clears and delegates to Add. Add and Remove
 * change the set in place and raise the change notification on every call.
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
  // Set of String
  [SuppressMessage("ReSharper", "InconsistentNaming")]
  internal class PropertySetOfString : PropertyBase<HashSet<String>>, IDataBackedProperty
  {
    #region Public Constructors

    /// <summary>
    /// A null input reaches the base constructor as a null set, before the assertion below runs.
    /// </summary>
    public PropertySetOfString(string name, IEnumerable<String> value) :
      base(name, value != null
               ? EnumerableUtil.ToHashSet(value, StringComparer.OrdinalIgnoreCase)
               : null,
           PropertyType.DATA_BACKED)
    {
      G2Debug.AssertNotNull(value);
    }

    #endregion

    #region IDataBackedProperty Members

    public override bool IsSetOfValues => true;

    #endregion

    #region Public Methods

    public override Result<IEnumerable<string>> ValueAsSetOfString()
    {
      return Result.Success((IEnumerable<String>)value);
    }

    public override Result<IEnumerable<object>> ValueAsSet()
    {
      // No Cast is needed here: IEnumerable<T> is covariant for reference types, so this hands out
      // the stored set itself, viewed as objects.
      return Result.Success((IEnumerable<object>)value);
    }

    public override VoidResult Set(IEnumerable<string> values)
    {
      value.Clear();
      return Add(values);
    }

    public override VoidResult Add(IEnumerable<string> values)
    {
      G2Debug.AssertNotNull(values);

      value.UnionWith(values);
      RaiseValueChanged();

      return Result.VoidSuccess();
    }

    public override VoidResult Remove(IEnumerable<string> values)
    {
      G2Debug.AssertNotNull(values);

      value.ExceptWith(values);
      RaiseValueChanged();

      return Result.VoidSuccess();
    }

    public object Clone()
    {
      return CloneTyped();
    }

    public IDataBackedProperty CloneTyped()
    {
      return new PropertySetOfString(MetaData.NameWithMetaData, value);
    }

    #endregion
  }
}
