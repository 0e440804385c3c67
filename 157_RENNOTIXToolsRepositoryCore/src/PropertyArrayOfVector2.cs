/*
 * Holds an ordered list of Vector2 values as a data-backed property and parses such lists from
 * text. The constructor and Set both copy the incoming sequence into a new list. Set raises a
 * change notification only when the new contents differ in order or value from the old.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

#endregion

namespace RENNOTIX.Tools.Repository.Core
{
  // List<Vector2>
  [SuppressMessage("ReSharper", "InconsistentNaming")]
  internal class PropertyArrayOfVector2 : PropertyBase<List<Vector2>>, IDataBackedProperty
  {
    #region Public Constructors

    public PropertyArrayOfVector2(string nameWithMetaData, IEnumerable<Vector2> vectors) :
      base(nameWithMetaData, vectors.ToList(), PropertyType.DATA_BACKED)
    {
    }

    #endregion

    #region Public Methods

    public override VoidResult Set(IEnumerable<Vector2> newValue)
    {
      G2Debug.AssertNotNull(newValue);

      List<Vector2> oldValue = value;
      value = (List<Vector2>)newValue.ToList();
      if (!value.SequenceEqual(oldValue))
        RaiseValueChanged();

      return Result.VoidSuccess();
    }

    #endregion

    #region Public Methods and Operators

    /// <summary>
    /// Splits the text on ';' and converts each non-empty piece with the TypeConverter that
    /// TypeDescriptor returns for Vector2, so a trailing or doubled separator is skipped: "a;b;"
    /// yields three pieces, the last one empty, and two vectors. A null input throws from Split,
    /// and the FormatException handler does not catch that exception.
    /// </summary>
    public static Result<IEnumerable<Vector2>> Parse(string value)
    {
      try
      {
        var result = new List<Vector2>();

        string[] objects = value.Split(new[]{ ';' });
        TypeConverter converter = TypeDescriptor.GetConverter(typeof(Vector2));
        foreach (string stringVector in objects)
        {
          if (!stringVector.IsNullOrEmpty())
          {
            Vector2? vector = converter.ConvertFrom(stringVector) as Vector2?;
            if (!vector.HasValue)
            {
              // A conversion that returns no Vector2 fails the whole parse, and the message
              // reports the full input rather than the piece that failed.
              return Result.Failure("Could not convert '{0}' to List<Vector2>", value);
            }
            result.Add(vector.Value);
          }
        }

        return result;
      }
      catch (FormatException exception)
      {
        return Result.Failure(exception.Message);
      }
    }

    #endregion

    #region IDataBackedProperty Members

    public override bool IsSetOfValues => false;

    public object Clone()
    {
      return CloneTyped();
    }

    public override Result<IEnumerable<Vector2>> ValueAsArrayOfVector2()
    {
      return Result.Success((IEnumerable<Vector2>)value);
    }

    public IDataBackedProperty CloneTyped()
    {
      return new PropertyArrayOfVector2(MetaData.NameWithMetaData, value.ToList());
    }

    #endregion
  }
}
