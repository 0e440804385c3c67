/*
 * Provides code-backed properties. Instead of storing a value, CodeBackedProperty<U> reads and
 * writes through getter and setter delegates supplied by the owner. The typed Set overloads box
 * their argument and pass it to Set(Object). Set(Object) checks that the value is assignable to U,
 * calls the setter, and raises ValueChanged when the new object reference differs from the old
 * one. Typed reads go through ValueAs<T>, which succeeds only when T is assignable from U. Add and
 * Remove change the collection returned by the getter in place, so they work only for set-typed
 * properties whose current value implements ICollection of the requested element type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.Repository.Core
{
    /// <summary>
    /// Passes a null stored value and PropertyType.CODE_BACKED to PropertyBase&lt;Object&gt;. The
    /// value that callers see comes from the delegates of the derived class.
    /// </summary>
    public abstract class PropertyBase : PropertyBase <Object>
    {
        protected PropertyBase(string name) : base (name, null, PropertyType.CODE_BACKED)
        {
        }
    }

    public class CodeBackedProperty<U> : PropertyBase
    {
        private readonly Action <U> setter;
        private readonly Func<U> getter;
        /// <summary>
        /// True when U is enumerable but not string; string implements IEnumerable of char yet is
        /// handled as a single value.
        /// </summary>
        private readonly bool isSetOfValues;
        /// <summary>
        /// For a generic U this is its first type argument; otherwise it is U itself. For example,
        /// List&lt;int&gt; gives int, Dictionary&lt;string, int&gt; gives string, and
        /// Nullable&lt;int&gt; also gives int.
        /// </summary>
        private readonly Type valueType;

        public CodeBackedProperty(string name, Action <U> setter, Func<U> getter) : base(name)
        {
            G2Debug.AssertHasValue(name);
            G2Debug.AssertNotNull(setter);
            G2Debug.AssertNotNull(getter);

            Type type = typeof (U);
            valueType = type.IsGenericType ? type.GenericTypeArguments.First() : type;
            this.setter = setter;
            this.getter = getter;
            isSetOfValues = typeof (IEnumerable).IsAssignableFrom(typeof (U)) && typeof (U) != typeof (string);
        }

        public override object Value
        {
            get { return getter(); }
        }

        public override Type ValueType
        {
            get { return valueType; }
        }

        public override bool IsSetOfValues
        {
            get { return isSetOfValues; }
        }

        /// <summary>
        /// Fails for non-set properties. Otherwise it requests IEnumerable&lt;object&gt;, which
        /// succeeds only when that type is assignable from U. For example, List&lt;string&gt;
        /// passes through covariance, but List&lt;int&gt; fails because variance does not apply to
        /// value types.
        /// </summary>
        public override Result<IEnumerable<object>> ValueAsSet()
        {
            if (!IsSetOfValues)
                return Result.Failure(FAILURE_SET, "Getting", Name, typeof (U), typeof (object));

            return ValueAsSetOf<object>();
        }

        /// <summary>
        /// The check uses the declared type U, not the runtime value. So a property declared as
        /// object fails ValueAs&lt;string&gt; even when it currently holds a string.
        /// BoxCast.To&lt;T&gt; then converts the getter's result.
        /// </summary>
        public override Result<T> ValueAs<T>()
        {
            if (!typeof (T).IsAssignableFrom(typeof (U)))
                return Result.Failure(FAILURE, "Getting", Name, typeof (U), typeof (T));

            return Result.Success(BoxCast.To<T>(getter()));
        }

        public override Result<IEnumerable<T_REQUIRED>> ValueAsSetOf<T_REQUIRED>()
        {
            return ValueAs<IEnumerable<T_REQUIRED>>();
        }

        public override VoidResult Set(Object newValue)
        {
            // The old value is read before the setter runs, so the change check below compares
            // against the previous state.
            Object oldValue = getter();

            // A null newValue is accepted only when U can hold null; otherwise it fails as an object.
            Type type = newValue != null ? newValue.GetType() : (default(U) == null ? typeof (U) : typeof (object));
            // Assignability uses the runtime type of newValue. A List<int> can be set on an
            // IEnumerable<int> property. Set(5) on a long property fails, because the boxed int is
            // not assignable to long.
            if (!typeof (U).IsAssignableFrom(type))
                return Result.Failure(FAILURE, "Setting", Name, ValueType, type);

            setter(newValue == null ? default(U) : BoxCast.To<U>(newValue));

            // This is a reference comparison on objects. Two separately boxed equal values, such
            // as 5 and 5, count as different and raise ValueChanged. A getter that returns the
            // same reference that was set raises nothing.
            if (newValue != oldValue)
                RaiseValueChanged();

            return Result.VoidSuccess();
        }

        /// <summary>
        /// Appends to the live collection from the getter, so the owner's object changes without
        /// the setter being called. ValueChanged is raised even when valuesToAdd is empty.
        /// </summary>
        private VoidResult Add<T>(IEnumerable<T> valuesToAdd)
        {
            G2Debug.AssertNotNull(valuesToAdd);

            Result<ICollection<T>> valueAsCollection = GetValueAsCollection<T>();
            if (valueAsCollection.IsInvalid)
                return Result.ConvertFailure<ICollection<T>>(valueAsCollection);

            valueAsCollection.Payload.AddRange(valuesToAdd);
            RaiseValueChanged();

            return Result.VoidSuccess();
        }

        /// <summary>
        /// Mirrors Add: removes from the live collection without calling the setter and always
        /// raises ValueChanged on success.
        /// </summary>
        private VoidResult Remove<T>(IEnumerable<T> valuesToRemove)
        {
            G2Debug.AssertNotNull(valuesToRemove);

            Result<ICollection<T>> valueAsCollection = GetValueAsCollection<T>();
            if (valueAsCollection.IsInvalid)
                return Result.ConvertFailure<ICollection<T>>(valueAsCollection);

            valueAsCollection.Payload.RemoveRange(valuesToRemove);
            RaiseValueChanged();

            return Result.VoidSuccess();
        }

        /// <summary>
        /// Runs three checks in order: the property must be a set, T must be assignable to
        /// ValueType, and the current value must be an ICollection&lt;T&gt;. With U =
        /// List&lt;int&gt; and T = int, all three pass. With T = long, the second check fails
        /// because int is not assignable from long. A null value from the getter fails the third
        /// check.
        /// </summary>
        private Result<ICollection<T>> GetValueAsCollection<T>()
        {
            if (!IsSetOfValues)
                return Result.Failure(FAILURE_ADD, Name, "not a set of values.");

            Type typeOfT = typeof (T);
            if (!ValueType.IsAssignableFrom(typeOfT))
                return Result.Failure(FAILURE_ADD, Name,
                                      string.Format("a Set<{0}>, not a Set<{1}>.", ValueType, typeOfT));

            var valuesAsCollection = getter() as ICollection<T>;
            if (valuesAsCollection == null)
                return Result.Failure(FAILURE_ADD, Name,
                                      string.Format(
                                          "not an ICollection and thus does not allow adding values.")
                    );

            return Result.Success(valuesAsCollection);
        }

        #region OVERLOADS OF THE Set-METHOD that CONVERT DIFFERENT DATA TYPES INTO A BOXED Object -- EVERYTHING ELSE IS FORWARDED TO Set(Object newval)

        /// <summary>
        /// These overloads only box their argument, so success depends entirely on the type test in
        /// Set(Object). For example, Set(byte) succeeds only when U can hold a byte.
        /// </summary>
        public override VoidResult Set(string newValue)
        {
            return Set((Object) newValue);
        }

        public override VoidResult Set(IEnumerable<string> values)
        {
            return Set((Object) values);
        }

        /// <summary>
        /// This reader and the other typed readers below use ValueAs&lt;T&gt;, so each one succeeds
        /// only when its target type is assignable from the declared U.
        /// </summary>
        public override Result<string> ValueAsString()
        {
            return ValueAs<string>();
        }

        public override Result<IEnumerable<string>> ValueAsSetOfString()
        {
            return ValueAs<IEnumerable<string>>();
        }

        public override VoidResult Set(Guid newValue)
        {
            return Set((Object) newValue);
        }

        public override VoidResult Set(IEnumerable<Guid> values)
        {
            return Set((Object) values);
        }

        public override Result<Guid> ValueAsGuid()
        {
            return ValueAs<Guid>();
        }

        public override Result<IEnumerable<Guid>> ValueAsSetOfGuid()
        {
            return ValueAs<IEnumerable<Guid>>();
        }

        /// <summary>
        /// The boxed value stays a decimal, so this succeeds only for a U that decimal is
        /// assignable to, such as decimal, object or IComparable.
        /// </summary>
        public override VoidResult Set(decimal newValue)
        {
            return Set((Object) newValue);
        }

        public override VoidResult Set(IEnumerable<decimal> values)
        {
            return Set((Object) values);
        }

        public override Result<decimal> ValueAsNumber()
        {
            return ValueAs<decimal>();
        }

        public override Result<IEnumerable<decimal>> ValueAsSetOfNumber()
        {
            return ValueAs<IEnumerable<decimal>>();
        }


        public override VoidResult Set(byte newValue)
        {
            return Set((Object) newValue);
        }

        public override VoidResult Set(IEnumerable<byte> values)
        {
            return Set((Object) values);
        }

        public override VoidResult Set(sbyte newValue)
        {
            return Set((Object) newValue);
        }

        public override VoidResult Set(IEnumerable<sbyte> values)
        {
            return Set((Object) values);
        }

        public override VoidResult Set(ushort newValue)
        {
            return Set((Object) newValue);
        }

        public override VoidResult Set(IEnumerable<ushort> values)
        {
            return Set((Object) values);
        }

        public override VoidResult Set(short newValue)
        {
            return Set((Object) newValue);
        }

        public override VoidResult Set(IEnumerable<short> values)
        {
            return Set((Object) values);
        }

        public override VoidResult Set(uint newValue)
        {
            return Set((Object) newValue);
        }

        public override VoidResult Set(IEnumerable<uint> values)
        {
            return Set((Object) values);
        }

        public override VoidResult Set(int newValue)
        {
            return Set((Object) newValue);
        }

        public override VoidResult Set(IEnumerable<int> values)
        {
            return Set((Object) values);
        }

        public override VoidResult Set(ulong newValue)
        {
            return Set((Object) newValue);
        }

        public override VoidResult Set(IEnumerable<ulong> values)
        {
            return Set((Object) values);
        }

        public override VoidResult Set(long newValue)
        {
            return Set((Object) newValue);
        }

        public override VoidResult Set(IEnumerable<long> values)
        {
            return Set((Object) values);
        }

        public override VoidResult Set(float newValue)
        {
            return Set((Object) newValue);
        }

        public override VoidResult Set(IEnumerable<float> values)
        {
            return Set((Object) values);
        }

        public override VoidResult Set(double newValue)
        {
            return Set((Object) newValue);
        }

        public override VoidResult Set(IEnumerable<double> values)
        {
            return Set((Object) values);
        }

        #endregion

        /// <summary>
        /// Each overload fixes T for the generic helper. The element type passed in must be
        /// assignable to ValueType, and the current value must be an ICollection of exactly that
        /// element type.
        /// </summary>
        public override VoidResult Add(IEnumerable<string> newValues)
        {
            return Add<string>(newValues);
        }

        public override VoidResult Add(IEnumerable<Guid> newValues)
        {
            return Add<Guid>(newValues);
        }

        public override VoidResult Add(IEnumerable<byte> newValues)
        {
            return Add<byte>(newValues);
        }

        public override VoidResult Add(IEnumerable<sbyte> newValues)
        {
            return Add<sbyte>(newValues);
        }

        public override VoidResult Add(IEnumerable<ushort> newValues)
        {
            return Add<ushort>(newValues);
        }

        public override VoidResult Add(IEnumerable<short> newValues)
        {
            return Add<short>(newValues);
        }

        public override VoidResult Add(IEnumerable<uint> newValues)
        {
            return Add<uint>(newValues);
        }

        public override VoidResult Add(IEnumerable<int> newValues)
        {
            return Add<int>(newValues);
        }

        public override VoidResult Add(IEnumerable<ulong> newValues)
        {
            return Add<ulong>(newValues);
        }

        public override VoidResult Add(IEnumerable<long> newValues)
        {
            return Add<long>(newValues);
        }

        public override VoidResult Add(IEnumerable<float> newValues)
        {
            return Add<float>(newValues);
        }

        public override VoidResult Add(IEnumerable<double> newValues)
        {
            return Add<double>(newValues);
        }

        /// <summary>
        /// These Remove overloads route through the same collection checks as Add and then remove
        /// the given values from the live collection.
        /// </summary>
        public override VoidResult Remove(IEnumerable<string> newValues)
        {
            return Remove<string>(newValues);
        }

        public override VoidResult Remove(IEnumerable<Guid> newValues)
        {
            return Remove<Guid>(newValues);
        }

        public override VoidResult Remove(IEnumerable<byte> newValues)
        {
            return Remove<byte>(newValues);
        }

        public override VoidResult Remove(IEnumerable<sbyte> newValues)
        {
            return Remove<sbyte>(newValues);
        }

        public override VoidResult Remove(IEnumerable<ushort> newValues)
        {
            return Remove<ushort>(newValues);
        }

        public override VoidResult Remove(IEnumerable<short> newValues)
        {
            return Remove<short>(newValues);
        }

        public override VoidResult Remove(IEnumerable<uint> newValues)
        {
            return Remove<uint>(newValues);
        }

        public override VoidResult Remove(IEnumerable<int> newValues)
        {
            return Remove<int>(newValues);
        }

        public override VoidResult Remove(IEnumerable<ulong> newValues)
        {
            return Remove<ulong>(newValues);
        }

        public override VoidResult Remove(IEnumerable<long> newValues)
        {
            return Remove<long>(newValues);
        }

        public override VoidResult Remove(IEnumerable<float> newValues)
        {
            return Remove<float>(newValues);
        }

        public override VoidResult Remove(IEnumerable<double> newValues)
        {
            return Remove<double>(newValues);
        }
    }

}
