/*
 * Wraps one Vector3 as a data-backed, single-value property and parses one from text through the
 * TypeConverter that TypeDescriptor returns for Vector3. Set stores the result of cloning the
 * incoming vector instead of the caller's instance. It raises the change notification only when
 * the new and old values compare unequal.
 */
#region

using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

#endregion

namespace RENNOTIX.Tools.Repository.Core
{
  // Vector3
  [SuppressMessage("ReSharper", "InconsistentNaming")]
  internal class PropertyVector3 : PropertyBase<Vector3>, IDataBackedProperty
  {
    #region Public Constructors

    public PropertyVector3(string name, Vector3 value) : base(name, value, PropertyType.DATA_BACKED)
    {
    }

    #endregion

    #region Public Methods

    public static Result<Vector3> ParseVector3(string value)
    {
      try
      {
        // The converter decides which text format is accepted. A result that is not a Vector3
        // becomes a failure naming the input, and a FormatException becomes a failure carrying its
        // message; other exceptions propagate.
        Vector3? result = TypeDescriptor.GetConverter(typeof(Vector3)).ConvertFrom(value) as Vector3?;
        if (result == null)
          return Result.Failure("Could not cast '{0}' to Vector3", value);
        return result.Value;
      }
      catch (FormatException exception)
      {
        return Result.Failure(exception.Message);
      }
    }

    #endregion

    #region IDataBackedProperty Members

    public override bool IsSetOfValues => false;

    public override Result<Vector3> ValueAsVector3()
    {
      return Result.Success(value);
    }

    public override VoidResult Set(Vector3 newValue)
    {
      G2Debug.AssertNotNull(newValue);

      Vector3 oldValue = value;

      value = (Vector3)newValue.Clone();
      if (newValue != oldValue)
        RaiseValueChanged();

      return Result.VoidSuccess();
    }

    public object Clone()
    {
      return CloneTyped();
    }

    public IDataBackedProperty CloneTyped()
    {
      return new PropertyVector3(MetaData.NameWithMetaData, value);
    }

    #endregion
  }
}
