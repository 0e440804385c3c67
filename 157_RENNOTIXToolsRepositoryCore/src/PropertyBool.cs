/*
 * Wraps one Boolean as a data-backed, single-value property. Set stores the new value every time
 * but raises the change notification only when it differs from the previous one, so writing true
 * over true is silent. Clones are new instances built from the same name-with-metadata string and
 * value.
 */
#region

using System;
using System.Diagnostics.CodeAnalysis;
using RENNOTIX.Tools.Base;

#endregion

namespace RENNOTIX.Tools.Repository.Core
{
  // Bool
  [SuppressMessage("ReSharper", "InconsistentNaming")]
  internal class PropertyBool : PropertyBase<Boolean>, IDataBackedProperty
  {
    #region Public Constructors

    public PropertyBool(string name, Boolean value) : base(name, value, PropertyType.DATA_BACKED)
    {
    }

    #endregion

    #region Public Properties

    public override bool IsSetOfValues => false;

    #endregion

    #region Public Methods

    public override Result<Boolean> ValueAsBool()
    {
      return Result.Success(value);
    }

    public override VoidResult Set(Boolean newValue)
    {
      Boolean oldValue = value;
      value = newValue;
      if (newValue != oldValue)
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
      return new PropertyBool(MetaData.NameWithMetaData, value);
    }

    #endregion
  }
}
