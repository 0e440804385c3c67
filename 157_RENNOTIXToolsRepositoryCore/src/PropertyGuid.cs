/*
 * Wraps one Guid as a data-backed, single-value property. Set always stores the new Guid and
 * raises the change notification only when it differs from the old one, so Guid.Empty written over
 * Guid.Empty is silent. CloneTyped rebuilds the property from its name-with-metadata string and
 * current value.
 */
#region

using System;
using System.Diagnostics.CodeAnalysis;
using RENNOTIX.Tools.Base;

#endregion

namespace RENNOTIX.Tools.Repository.Core
{
  // Guid
  [SuppressMessage("ReSharper", "InconsistentNaming")]
  internal class PropertyGuid : PropertyBase<Guid>, IDataBackedProperty
  {
    #region Public Constructors

    public PropertyGuid(string name, Guid value) : base(name, value, PropertyType.DATA_BACKED)
    {
    }

    #endregion

    #region Public Properties

    public override bool IsSetOfValues => false;

    #endregion

    #region Public Methods

    public override Result<Guid> ValueAsGuid()
    {
      return Result.Success(value);
    }

    public override VoidResult Set(Guid newValue)
    {
      Guid oldValue = value;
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
      return new PropertyGuid(MetaData.NameWithMetaData, value);
    }

    #endregion
  }
}
