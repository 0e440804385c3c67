/*
 * Holds an unordered set of decimals as a data-backed property and accepts input of any built-in
 * numeric type. Each typed constructor starts from an empty HashSet<decimal> and calls the
 * matching Add. Each typed Set, Add and Remove maps its elements through Convert.ToDecimal and
 * hands the sequence to the decimal overload, which alone touches the stored set. Set clears and
 * then adds, and every Add and Remove raises the change notification even when membership is
 * unchanged. ValueAsSet exposes the members boxed as objects.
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
  // Set of number, .Net boxing
  [SuppressMessage("ReSharper", "InconsistentNaming")]
  internal class PropertySetOfNumber : PropertyBase<HashSet<Decimal>>, IDataBackedProperty
  {
    #region IDataBackedProperty Members

    public override bool IsSetOfValues => true;

    public object Clone()
    {
      return CloneTyped();
    }

    public IDataBackedProperty CloneTyped()
    {
      // The live set goes to the decimal constructor, which builds the new property's set through
      // ToHashSet.
      return new PropertySetOfNumber(MetaData.NameWithMetaData, value);
    }

    #endregion

    #region Public Constructors

    public PropertySetOfNumber(string name, IEnumerable<decimal> values) :
        base(name, values.ToHashSet(), PropertyType.DATA_BACKED)
    {
    }

    /// <summary>
    /// Typed constructors fill the set through Add, so the change notification is raised once while
    /// the object is still being built.
    /// </summary>
    public PropertySetOfNumber(string name, IEnumerable<byte> values) :
      base(name, new HashSet<decimal>(), PropertyType.DATA_BACKED)
    {
      Add(values);
    }

    public PropertySetOfNumber(string name, IEnumerable<sbyte> values) :
      base(name, new HashSet<decimal>(), PropertyType.DATA_BACKED)
    {
      Add(values);
    }

    public PropertySetOfNumber(string name, IEnumerable<ushort> values) :
      base(name, new HashSet<decimal>(), PropertyType.DATA_BACKED)
    {
      Add(values);
    }

    public PropertySetOfNumber(string name, IEnumerable<short> values) :
      base(name, new HashSet<decimal>(), PropertyType.DATA_BACKED)
    {
      Add(values);
    }

    public PropertySetOfNumber(string name, IEnumerable<uint> values) :
      base(name, new HashSet<decimal>(), PropertyType.DATA_BACKED)
    {
      Add(values);
    }

    public PropertySetOfNumber(string name, IEnumerable<int> values) :
      base(name, new HashSet<decimal>(), PropertyType.DATA_BACKED)
    {
      Add(values);
    }

    public PropertySetOfNumber(string name, IEnumerable<ulong> values) :
      base(name, new HashSet<decimal>(), PropertyType.DATA_BACKED)
    {
      Add(values);
    }

    public PropertySetOfNumber(string name, IEnumerable<long> values) :
      base(name, new HashSet<decimal>(), PropertyType.DATA_BACKED)
    {
      Add(values);
    }

    public PropertySetOfNumber(string name, IEnumerable<float> values) :
      base(name, new HashSet<decimal>(), PropertyType.DATA_BACKED)
    {
      Add(values);
    }

    /// <summary>
    /// Conversion from double throws OverflowException for NaN, infinities or out-of-range
    /// magnitudes, and that exception then leaves the constructor.
    /// </summary>
    public PropertySetOfNumber(string name, IEnumerable<double> values) :
      base(name, new HashSet<decimal>(), PropertyType.DATA_BACKED)
    {
      Add(values);
    }

    #endregion

    #region Public Methods

    public override Result<IEnumerable<decimal>> ValueAsSetOfNumber()
    {
      return Result.Success((IEnumerable<Decimal>)value);
    }

    public override Result<IEnumerable<object>> ValueAsSet()
    {
      // Each decimal is boxed lazily as the caller enumerates, over the live set rather than a
      // snapshot.
      return Result.Success(value.Cast<object>());
    }

    /// <summary>
    /// Clearing first means Set replaces membership outright: with {1, 2} stored, Set([2, 3])
    /// leaves {2, 3}.
    /// </summary>
    public override VoidResult Set(IEnumerable<decimal> values)
    {
      value.Clear();
      return Add(values);
    }

    public override VoidResult Add(IEnumerable<decimal> values)
    {
      // HashSet<decimal> uses decimal equality, which ignores scale, so adding 1.0m to a set
      // holding 1m changes nothing. UnionWith also drops duplicates within the input.
      value.UnionWith(values);
      RaiseValueChanged();

      return Result.VoidSuccess();
    }

    public override VoidResult Remove(IEnumerable<decimal> values)
    {
      // ExceptWith ignores values that are not present, so removing 5m from {1m, 2m} leaves the
      // set unchanged, though the notification still follows.
      value.ExceptWith(values);
      RaiseValueChanged();

      return Result.VoidSuccess();
    }

    public override VoidResult Set(IEnumerable<Byte> values)
    {
      // Select with the Convert.ToDecimal method group binds to the Byte overload. The conversion
      // runs lazily inside UnionWith, after Set has already cleared the set.
      return Set(values.Select(Convert.ToDecimal));
    }

    /// <summary>
    /// Add and Remove for each numeric type are sealed, so no subclass can change them, including
    /// the calls made from the constructors.
    /// </summary>
    public sealed override VoidResult Add(IEnumerable<Byte> values)
    {
      return Add(values.Select(Convert.ToDecimal));
    }

    public sealed override VoidResult Remove(IEnumerable<Byte> values)
    {
      return Remove(values.Select(Convert.ToDecimal));
    }

    public override VoidResult Set(IEnumerable<SByte> values)
    {
      return Set(values.Select(Convert.ToDecimal));
    }

    public sealed override VoidResult Add(IEnumerable<SByte> values)
    {
      return Add(values.Select(Convert.ToDecimal));
    }

    public sealed override VoidResult Remove(IEnumerable<SByte> values)
    {
      return Remove(values.Select(Convert.ToDecimal));
    }

    public override VoidResult Set(IEnumerable<UInt16> values)
    {
      return Set(values.Select(Convert.ToDecimal));
    }

    public sealed override VoidResult Add(IEnumerable<UInt16> values)
    {
      return Add(values.Select(Convert.ToDecimal));
    }

    public sealed override VoidResult Remove(IEnumerable<UInt16> values)
    {
      return Remove(values.Select(Convert.ToDecimal));
    }

    public override VoidResult Set(IEnumerable<Int16> values)
    {
      return Set(values.Select(Convert.ToDecimal));
    }

    public sealed override VoidResult Add(IEnumerable<Int16> values)
    {
      return Add(values.Select(Convert.ToDecimal));
    }

    public sealed override VoidResult Remove(IEnumerable<Int16> values)
    {
      return Remove(values.Select(Convert.ToDecimal));
    }

    public override VoidResult Set(IEnumerable<UInt32> values)
    {
      return Set(values.Select(Convert.ToDecimal));
    }

    public sealed override VoidResult Add(IEnumerable<UInt32> values)
    {
      return Add(values.Select(Convert.ToDecimal));
    }

    public sealed override VoidResult Remove(IEnumerable<UInt32> values)
    {
      return Remove(values.Select(Convert.ToDecimal));
    }

    public override VoidResult Set(IEnumerable<Int32> values)
    {
      return Set(values.Select(Convert.ToDecimal));
    }

    public sealed override VoidResult Add(IEnumerable<Int32> values)
    {
      return Add(values.Select(Convert.ToDecimal));
    }

    public sealed override VoidResult Remove(IEnumerable<Int32> values)
    {
      return Remove(values.Select(Convert.ToDecimal));
    }

    public override VoidResult Set(IEnumerable<UInt64> values)
    {
      return Set(values.Select(Convert.ToDecimal));
    }

    public sealed override VoidResult Add(IEnumerable<UInt64> values)
    {
      return Add(values.Select(Convert.ToDecimal));
    }

    public sealed override VoidResult Remove(IEnumerable<UInt64> values)
    {
      return Remove(values.Select(Convert.ToDecimal));
    }

    public override VoidResult Set(IEnumerable<Int64> values)
    {
      return Set(values.Select(Convert.ToDecimal));
    }

    public sealed override VoidResult Add(IEnumerable<Int64> values)
    {
      return Add(values.Select(Convert.ToDecimal));
    }

    public sealed override VoidResult Remove(IEnumerable<Int64> values)
    {
      return Remove(values.Select(Convert.ToDecimal));
    }

    public override VoidResult Set(IEnumerable<Single> values)
    {
      // Convert.ToDecimal(Single) keeps about seven significant digits, so floats that convert to
      // the same decimal merge into one member.
      return Set(values.Select(Convert.ToDecimal));
    }

    public sealed override VoidResult Add(IEnumerable<Single> values)
    {
      return Add(values.Select(Convert.ToDecimal));
    }

    public sealed override VoidResult Remove(IEnumerable<Single> values)
    {
      return Remove(values.Select(Convert.ToDecimal));
    }

    public override VoidResult Set(IEnumerable<Double> values)
    {
      // Convert.ToDecimal(Double) rounds to 15 significant digits. A NaN or out-of-range element
      // throws OverflowException during UnionWith, after Clear, so the set keeps only the elements
      // converted before the failing one and no notification is raised.
      return Set(values.Select(Convert.ToDecimal));
    }

    public sealed override VoidResult Add(IEnumerable<Double> values)
    {
      // Conversion happens element by element inside UnionWith, so an overflowing element partway
      // through leaves the earlier elements added and skips the notification.
      return Add(values.Select(Convert.ToDecimal));
    }

    public sealed override VoidResult Remove(IEnumerable<Double> values)
    {
      return Remove(values.Select(Convert.ToDecimal));
    }

    #endregion
  }
}
