/*
 * Holds an ordered list of 32-bit integers as a data-backed property that reports itself as one
 * value, not a set. Reads hand out the stored list itself, typed as a sequence. Writes replace it
 * with a fresh list and raise a change notification only when the contents differ.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using RENNOTIX.Tools.Base;

#endregion

namespace RENNOTIX.Tools.Repository.Core
{
  // Array<int32>
  [SuppressMessage("ReSharper", "InconsistentNaming")]
  internal class PropertyArrayOfInt : PropertyBase<List<int>>, IDataBackedProperty
  {
    #region Public Constructors

    public PropertyArrayOfInt(string nameWithMetaData, List<int> value) : base(nameWithMetaData, value, PropertyType.DATA_BACKED)
    {
    }

    #endregion

    #region Public Properties

    public override bool IsSetOfValues => false;

    #endregion

    #region Public Methods

    public override Result<IEnumerable<int>> ValueAsArrayOfInt()
    {
      return Result.Success((IEnumerable<int>)value);
    }

    public override VoidResult Set(IEnumerable<int> newValue)
    {

      G2Debug.AssertNotNull(newValue);

      List<int> oldValue = value;
      value = (List<int>)newValue.ToList();
      // SequenceEqual compares element by element in order, so [1,2] replaced by [2,1] raises the
      // notification, while the same numbers in the same order do not.
      if (!value.SequenceEqual(oldValue))
        RaiseValueChanged();

      return Result.VoidSuccess();
    }

    #endregion

    #region IDataBackedProperty Members

    public object Clone()
    {
      return CloneTyped();
    }

    public IDataBackedProperty CloneTyped()
    {
      return new PropertyArrayOfInt(MetaData.NameWithMetaData,
                                    ((IEnumerable<int>)value).ToList());
    }

    #endregion
  }
}
