/*
 * Wraps one decimal as a data-backed, single-value property. Every numeric Set overload converts
 * its argument with Convert.ToDecimal and funnels into Set(Decimal). That overload is the only
 * place that stores the value and decides whether to raise the change notification.
 */
#region

using System;
using System.Diagnostics.CodeAnalysis;
using RENNOTIX.Tools.Base;

#endregion

namespace RENNOTIX.Tools.Repository.Core
{
  // number
  [SuppressMessage("ReSharper", "InconsistentNaming")]
  internal class PropertyNumber : PropertyBase<decimal>, IDataBackedProperty
  {
    #region Public Constructors

    public PropertyNumber(string name, Decimal value) : base(name, value, PropertyType.DATA_BACKED)
    {
    }

    #endregion

    #region Public Properties

    public override bool IsSetOfValues => false;

    #endregion

    #region IDataBackedProperty Members

    public object Clone()
    {
      return CloneTyped();
    }

    public IDataBackedProperty CloneTyped()
    {
      return new PropertyNumber(MetaData.NameWithMetaData, value);
    }

    #endregion

    #region Public Methods

    public override Result<Decimal> ValueAsNumber()
    {
      return Result.Success(value);
    }

    public override VoidResult Set(Decimal newValue)
    {
      Decimal oldValue = value;
      value = newValue;
      // Decimal equality ignores scale: with 1m stored, Set(1.0m) stores 1.0m yet raises nothing,
      // because 1.0m == 1m.
      if (newValue != oldValue)
        RaiseValueChanged();

      return Result.VoidSuccess();
    }

    public override VoidResult Set(Byte newValue)
    {
      return Set(Convert.ToDecimal(newValue));
    }

    public override VoidResult Set(SByte newValue)
    {
      return Set(Convert.ToDecimal(newValue));
    }

    public override VoidResult Set(UInt16 newValue)
    {
      return Set(Convert.ToDecimal(newValue));
    }

    public override VoidResult Set(Int16 newValue)
    {
      return Set(Convert.ToDecimal(newValue));
    }

    public override VoidResult Set(UInt32 newValue)
    {
      return Set(Convert.ToDecimal(newValue));
    }

    public override VoidResult Set(Int32 newValue)
    {
      return Set(Convert.ToDecimal(newValue));
    }

    public override VoidResult Set(UInt64 newValue)
    {
      return Set(Convert.ToDecimal(newValue));
    }

    public override VoidResult Set(Int64 newValue)
    {
      return Set(Convert.ToDecimal(newValue));
    }

    public override VoidResult Set(Single newValue)
    {
      // Convert.ToDecimal(Single) keeps about seven significant digits. It throws
      // OverflowException for NaN or values outside the decimal range, and then nothing is stored.
      return Set(Convert.ToDecimal(newValue));
    }

    public override VoidResult Set(Double newValue)
    {
      // Convert.ToDecimal(Double) rounds to 15 significant digits. It throws OverflowException for
      // NaN, infinities or magnitudes beyond the decimal range before Set(Decimal) runs.
      return Set(Convert.ToDecimal(newValue));
    }

    #endregion
  }
}
