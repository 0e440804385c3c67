/*
 * Keeps one value of type T together with the metadata parsed from its name. It offers a virtual
 * read and write for each supported value type, and most of these fail in this base, so a derived
 * property overrides only the types it holds. Untyped calls are routed by runtime type.
 * Set(object) hands a boxed value to its typed overload, while Add and Remove pass single values
 * and collections through ChangeValues. A single string is reread as a number, Guid or bool, and a
 * string collection as numbers or Guids. ResourceID reads are built on ValueAsString and
 * ResourceID writes on the string setters, so they follow whatever a derived property does with
 * strings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.Repository.Core
{
    /// <summary>
    /// Base of every property: holds the value of type T and the name with its meta data. Every
    /// typed getter and setter fails unless a derived property overrides it for its own type;
    /// strings that read as numbers or Guids are passed on to the number or Guid overloads.
    /// </summary>
    public abstract class PropertyBase<T> : IProperty
    {
        /// <summary>
        /// In FAILURE and FAILURE_SET the four placeholders take, in order: the verb "Getting" or
        /// "Setting", the property name, its ValueType, and the requested or given type (or the
        /// text "null"). FAILURE_ADD takes the name and a reason that completes its sentence.
        /// </summary>
        protected const string FAILURE = "{0} property '{1}' of type '{2}' as '{3}' FAILED.";
        protected const string FAILURE_SET = "{0} property '{1}' of type '{2}' as a set of '{3}' FAILED: the property is not a set of values.";
        protected const string FAILURE_ADD = "Changing the values of property '{0}' FAILED: the property is {1}";

        private readonly PropertyMetaData metaData;
        private readonly PropertyType type;

        /// <summary>
        /// Protected, so derived properties can read and replace it in their overrides. This base
        /// class only reads it.
        /// </summary>
        protected T value;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A name whose metadata does not parse still yields a property: its metadata is made by
        /// CreateInvalid from the raw text, so the constructor does not fail on it.
        /// </summary>
        protected PropertyBase(string nameWithMetaData, T value, PropertyType type)
        {
            G2Debug.AssertHasValue(nameWithMetaData);

            var parsed = PropertyMetaData.Parse(nameWithMetaData);
            metaData = parsed.IsValid ? parsed.Payload : PropertyMetaData.CreateInvalid(nameWithMetaData);
            this.value = value;
            this.type = type;
        }

        public string Name
        {
            get { return metaData.Name; }
        }

        public PropertyMetaData MetaData
        {
            get { return metaData; }
        }

        public PropertyType Type
        {
            get { return type; }
        }

        /// <summary>
        /// A value-type T is boxed on each read.
        /// </summary>
        public virtual object Value
        {
            get { return value; }
        }

        /// <summary>
        /// For a generic T such as HashSet&lt;string&gt; this is its first type argument, as for
        /// code-backed properties.
        /// </summary>
        public virtual Type ValueType
        {
            // Worked examples: T = decimal gives decimal, T = List<Guid> gives Guid, and T =
            // Nullable<int>, being generic too, gives int. Only the first argument is taken, so
            // Dictionary<string, int> would give string.
            get { return typeof(T).IsGenericType ? typeof(T).GenericTypeArguments.First() : typeof(T); }
        }

        /// <summary>
        /// Each derived property says whether its value is a collection. The set getters below fail
        /// when it says no, even if the value happens to be enumerable.
        /// </summary>
        public abstract bool IsSetOfValues { get; }

        /// <summary>
        /// A property holds its own value; only a DefaultProperty stands for a template's value.
        /// </summary>
        public bool IsDefaultValue
        {
            get { return false; }
        }

        /// <summary>
        /// The delegate is copied to a local first, so a handler removed on another thread between
        /// the null check and the call cannot cause a null dereference. The event always names
        /// "Value".
        /// </summary>
        protected void RaiseValueChanged()
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs("Value"));
        }

        private ErrorResult GetFailure(Type requested)
        {
            // The message reports ValueType rather than T, so a List<Guid> property is named as
            // Guid.
            return Result.Failure(FAILURE, "Getting", Name, ValueType, requested);
        }

        private ErrorResult SetFailure(Type given)
        {
            return Result.Failure(FAILURE, "Setting", Name, ValueType, given);
        }

        #region Getters

        /// <summary>
        /// T_REQUIRED may be any type the value is assignable to, including a base class or an
        /// interface. The cast goes through object because C# cannot convert one type parameter
        /// straight to another. A null value fails, since "is" is false for null.
        /// </summary>
        public virtual Result<T_REQUIRED> ValueAs<T_REQUIRED>()
        {
            if (value is T_REQUIRED)
                return Result.Success((T_REQUIRED)(object)value);

            return GetFailure(typeof(T_REQUIRED));
        }

        public virtual Result<IEnumerable<T_REQUIRED>> ValueAsSetOf<T_REQUIRED>()
        {
            // Through reference-type covariance, a List<string> value also passes for T_REQUIRED
            // object. The same collection instance is returned, not a copy.
            var values = value as IEnumerable<T_REQUIRED>;
            if (!IsSetOfValues || values == null)
                return Result.Failure(FAILURE_SET, "Getting", Name, ValueType, typeof(T_REQUIRED));

            return Result.Success(values);
        }

        public virtual Result<IEnumerable<object>> ValueAsSet()
        {
            // Any non-generic IEnumerable works here. Cast<object> boxes value-type elements and
            // yields them lazily from the live collection.
            var values = value as IEnumerable;
            if (!IsSetOfValues || values == null)
                return Result.Failure(FAILURE_SET, "Getting", Name, ValueType, typeof(object));

            return Result.Success(values.Cast<object>());
        }

        public virtual Result<string> ValueAsString() { return GetFailure(typeof(string)); }
        public virtual Result<IEnumerable<string>> ValueAsSetOfString() { return GetFailure(typeof(IEnumerable<string>)); }
        public virtual Result<Guid> ValueAsGuid() { return GetFailure(typeof(Guid)); }
        public virtual Result<IEnumerable<Guid>> ValueAsSetOfGuid() { return GetFailure(typeof(IEnumerable<Guid>)); }
        public virtual Result<decimal> ValueAsNumber() { return GetFailure(typeof(decimal)); }
        public virtual Result<IEnumerable<decimal>> ValueAsSetOfNumber() { return GetFailure(typeof(IEnumerable<decimal>)); }
        // Code-backed properties give bools and vectors through ValueAs, which checks the type of their member.
        public virtual Result<bool> ValueAsBool() { return type == PropertyType.CODE_BACKED ? ValueAs<bool>() : GetFailure(typeof(bool)); }
        public virtual Result<Vector2> ValueAsVector2() { return type == PropertyType.CODE_BACKED ? ValueAs<Vector2>() : GetFailure(typeof(Vector2)); }
        public virtual Result<Vector3> ValueAsVector3() { return type == PropertyType.CODE_BACKED ? ValueAs<Vector3>() : GetFailure(typeof(Vector3)); }
        public virtual Result<IEnumerable<Vector2>> ValueAsArrayOfVector2() { return type == PropertyType.CODE_BACKED ? ValueAs<IEnumerable<Vector2>>() : GetFailure(typeof(IEnumerable<Vector2>)); }
        public virtual Result<IEnumerable<int>> ValueAsArrayOfInt() { return type == PropertyType.CODE_BACKED ? ValueAs<IEnumerable<int>>() : GetFailure(typeof(IEnumerable<int>)); }

        /// <summary>
        /// Resource references are stored as their text form.
        /// </summary>
        public virtual Result<ResourceID> ValueAsResourceID()
        {
            // ValueAsString is virtual, so this works for any derived property that can give a
            // string. Its failure is passed on through ConvertFailure, retyped for ResourceID.
            var text = ValueAsString();
            if (text.HasFailed)
                return Result.ConvertFailure(text);

            return Result.Success(new ResourceID(text.Payload));
        }

        public virtual Result<IEnumerable<ResourceID>> ValueAsSetOfResourceID()
        {
            var texts = ValueAsSetOfString();
            if (texts.HasFailed)
                return Result.ConvertFailure(texts);

            // ToList runs the conversion once, so the result is a snapshot of the strings at this
            // call rather than a lazy query.
            return Result.Success(texts.Payload.Select(text => new ResourceID(text)).ToList().AsEnumerable());
        }

        public virtual Result<RuntimeResourceID> ValueAsRuntimeResourceID()
        {
            var resourceId = ValueAsResourceID();
            if (resourceId.HasFailed)
                return Result.ConvertFailure(resourceId);

            return Result.Success(RuntimeResourceID.FromResourceID(resourceId.Payload));
        }

        public virtual Result<RuntimeResourceID> ValueAsPlatformSpecificRuntimeResourceID(string platform)
        {
            var resourceId = ValueAsResourceID();
            if (resourceId.HasFailed)
                return Result.ConvertFailure(resourceId);

            var id = resourceId.Payload;
            // A null or empty platform keeps the id as stored. Any other text goes through
            // ReplacePlatform before the runtime id is made.
            return Result.Success(RuntimeResourceID.FromResourceID(string.IsNullOrEmpty(platform) ? id : id.ReplacePlatform(platform)));
        }

        public virtual Result<IEnumerable<RuntimeResourceID>> ValueAsSetOfRuntimeResourceID()
        {
            var resourceIds = ValueAsSetOfResourceID();
            if (resourceIds.HasFailed)
                return Result.ConvertFailure(resourceIds);

            return Result.Success(resourceIds.Payload.Select(RuntimeResourceID.FromResourceID).ToList().AsEnumerable());
        }

        #endregion

        #region Setters

        /// <summary>
        /// Hands the value to the overload of its runtime type.
        /// </summary>
        public virtual VoidResult Set(object newValue)
        {
            // null has no runtime type to dispatch on, so it fails with the text "null" as the
            // given type.
            if (newValue == null)
                return Result.Failure(FAILURE, "Setting", Name, ValueType, "null");

            // An "is" test on a boxed value matches its exact type only: a boxed int never reaches
            // the decimal case, while an int[] reaches the IEnumerable<int> case through the
            // array's interfaces. Each match calls the typed virtual overload, so a derived
            // override receives it.
            if (newValue is string) return Set((string)newValue);
            if (newValue is decimal) return Set((decimal)newValue);
            if (newValue is bool) return Set((bool)newValue);
            if (newValue is Guid) return Set((Guid)newValue);
            if (newValue is ResourceID) return Set((ResourceID)newValue);
            if (newValue is Vector2) return Set((Vector2)newValue);
            if (newValue is Vector3) return Set((Vector3)newValue);
            if (newValue is byte) return Set((byte)newValue);
            if (newValue is sbyte) return Set((sbyte)newValue);
            if (newValue is ushort) return Set((ushort)newValue);
            if (newValue is short) return Set((short)newValue);
            if (newValue is uint) return Set((uint)newValue);
            if (newValue is int) return Set((int)newValue);
            if (newValue is ulong) return Set((ulong)newValue);
            if (newValue is long) return Set((long)newValue);
            if (newValue is float) return Set((float)newValue);
            if (newValue is double) return Set((double)newValue);
            if (newValue is IEnumerable<string>) return Set((IEnumerable<string>)newValue);
            if (newValue is IEnumerable<Guid>) return Set((IEnumerable<Guid>)newValue);
            if (newValue is IEnumerable<ResourceID>) return Set((IEnumerable<ResourceID>)newValue);
            if (newValue is IEnumerable<decimal>) return Set((IEnumerable<decimal>)newValue);
            if (newValue is IEnumerable<Vector2>) return Set((IEnumerable<Vector2>)newValue);
            if (newValue is IEnumerable<int>) return Set((IEnumerable<int>)newValue);
            if (newValue is IEnumerable<long>) return Set((IEnumerable<long>)newValue);
            if (newValue is IEnumerable<double>) return Set((IEnumerable<double>)newValue);
            if (newValue is IEnumerable<float>) return Set((IEnumerable<float>)newValue);
            if (newValue is IEnumerable<byte>) return Set((IEnumerable<byte>)newValue);
            if (newValue is IEnumerable<sbyte>) return Set((IEnumerable<sbyte>)newValue);
            if (newValue is IEnumerable<ushort>) return Set((IEnumerable<ushort>)newValue);
            if (newValue is IEnumerable<short>) return Set((IEnumerable<short>)newValue);
            if (newValue is IEnumerable<uint>) return Set((IEnumerable<uint>)newValue);
            if (newValue is IEnumerable<ulong>) return Set((IEnumerable<ulong>)newValue);

            // A collection typed by the element type object, such as a List<object> holding
            // strings, matches none of the cases and fails here.
            return SetFailure(newValue.GetType());
        }

        /// <summary>
        /// A single value or a collection of values, handed to the Add overload of its type.
        /// </summary>
        public virtual VoidResult Add(object newValue)
        {
            return ChangeValues(newValue, true);
        }

        public virtual VoidResult Remove(object valueToRemove)
        {
            return ChangeValues(valueToRemove, false);
        }

        private VoidResult ChangeValues(object values, bool add)
        {
            // Single values of eight types are accepted: string, Guid, ResourceID, decimal, int,
            // long, double and float. Each is wrapped by SingleValue and handed to the Add or
            // Remove overload chosen for what that returns. Collections of the same eight types go
            // straight to their overloads. Other types, such as byte or short, fail whether single
            // or in a collection.
            if (values == null)
                return Result.Failure(FAILURE_ADD, Name, "given no value.");

            if (values is string) return add ? Add(((string)values).SingleValue()) : Remove(((string)values).SingleValue());
            if (values is Guid) return add ? Add(((Guid)values).SingleValue()) : Remove(((Guid)values).SingleValue());
            if (values is ResourceID) return add ? Add(((ResourceID)values).SingleValue()) : Remove(((ResourceID)values).SingleValue());
            if (values is decimal) return add ? Add(((decimal)values).SingleValue()) : Remove(((decimal)values).SingleValue());
            if (values is int) return add ? Add(((int)values).SingleValue()) : Remove(((int)values).SingleValue());
            if (values is long) return add ? Add(((long)values).SingleValue()) : Remove(((long)values).SingleValue());
            if (values is double) return add ? Add(((double)values).SingleValue()) : Remove(((double)values).SingleValue());
            if (values is float) return add ? Add(((float)values).SingleValue()) : Remove(((float)values).SingleValue());
            if (values is IEnumerable<string>) return add ? Add((IEnumerable<string>)values) : Remove((IEnumerable<string>)values);
            if (values is IEnumerable<Guid>) return add ? Add((IEnumerable<Guid>)values) : Remove((IEnumerable<Guid>)values);
            if (values is IEnumerable<ResourceID>) return add ? Add((IEnumerable<ResourceID>)values) : Remove((IEnumerable<ResourceID>)values);
            if (values is IEnumerable<decimal>) return add ? Add((IEnumerable<decimal>)values) : Remove((IEnumerable<decimal>)values);
            if (values is IEnumerable<int>) return add ? Add((IEnumerable<int>)values) : Remove((IEnumerable<int>)values);
            if (values is IEnumerable<long>) return add ? Add((IEnumerable<long>)values) : Remove((IEnumerable<long>)values);
            if (values is IEnumerable<double>) return add ? Add((IEnumerable<double>)values) : Remove((IEnumerable<double>)values);
            if (values is IEnumerable<float>) return add ? Add((IEnumerable<float>)values) : Remove((IEnumerable<float>)values);

            return Result.Failure(FAILURE_ADD, Name, string.Format("not a set of '{0}'.", values.GetType()));
        }

        /// <summary>
        /// Stops at the first text that does not parse and returns false; callers ignore the
        /// partial list. With invariant culture and NumberStyles.Float, "1.5e3" gives 1500. "1,000"
        /// fails because thousands separators are not allowed, and "1e30" fails because it is
        /// beyond the range of decimal.
        /// </summary>
        private static bool TryParseNumbers(IEnumerable<string> texts, out List<decimal> numbers)
        {
            numbers = new List<decimal>();
            foreach (var text in texts)
            {
                decimal number;
                if (!decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                    return false;
                numbers.Add(number);
            }
            return true;
        }

        /// <summary>
        /// Uses the same all-or-nothing rule as TryParseNumbers, applied to Guids.
        /// </summary>
        private static bool TryParseGuids(IEnumerable<string> texts, out List<Guid> guids)
        {
            guids = new List<Guid>();
            foreach (var text in texts)
            {
                Guid guid;
                if (!Guid.TryParse(text, out guid))
                    return false;
                guids.Add(guid);
            }
            return true;
        }

        /// <summary>
        /// A string is taken as a number, a Guid or a bool when it reads as one.
        /// </summary>
        public virtual VoidResult Set(string newValue)
        {
            // Tried in the order number, Guid, bool. "2.5" goes to Set(decimal), "true" goes to
            // Set(bool), and "1" is read as a number, never as a bool. Text that none of them
            // reads, such as "abc" or "1,000", fails. The targets are virtual, so a derived
            // override receives the parsed value.
            if (newValue == null)
                return SetFailure(typeof(string));

            decimal number;
            if (decimal.TryParse(newValue, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                return Set(number);
            Guid guid;
            if (Guid.TryParse(newValue, out guid))
                return Set(guid);
            bool flag;
            if (bool.TryParse(newValue, out flag))
                return Set(flag);

            return SetFailure(typeof(string));
        }

        public virtual VoidResult Set(IEnumerable<string> values)
        {
            // The method groups Set, Add and Remove resolve to their IEnumerable<decimal> and
            // IEnumerable<Guid> overloads through the delegate types of ChangeStrings.
            return ChangeStrings(values, Set, Set, typeof(IEnumerable<string>));
        }

        public virtual VoidResult Add(IEnumerable<string> values)
        {
            return ChangeStrings(values, Add, Add, typeof(IEnumerable<string>));
        }

        public virtual VoidResult Remove(IEnumerable<string> values)
        {
            return ChangeStrings(values, Remove, Remove, typeof(IEnumerable<string>));
        }

        private VoidResult ChangeStrings(IEnumerable<string> values, Func<IEnumerable<decimal>, VoidResult> onNumbers,
            Func<IEnumerable<Guid>, VoidResult> onGuids, Type given)
        {
            if (values == null)
                return SetFailure(given);

            // ToList reads the input once, because up to two parsers walk it. The whole list must
            // be numbers, or the whole list Guids. ["1", "2"] goes to the number overload, while
            // ["1", "x"] matches neither and fails. An empty list fails too, because the Count
            // checks skip both parsers.
            var texts = values.ToList();
            List<decimal> numbers;
            if (texts.Count > 0 && TryParseNumbers(texts, out numbers))
                return onNumbers(numbers);
            List<Guid> guids;
            if (texts.Count > 0 && TryParseGuids(texts, out guids))
                return onGuids(guids);

            return SetFailure(given);
        }

        public virtual VoidResult Set(ResourceID newValue)
        {
            // The id's text goes through Set(string), so this only succeeds where Set(string), or
            // a derived override of it, accepts the text.
            return newValue == null ? SetFailure(typeof(ResourceID)) : Set(newValue.ToString());
        }

        public virtual VoidResult Set(IEnumerable<ResourceID> values)
        {
            // Each id is turned into its text, and the list goes through Set(IEnumerable<string>).
            // There, every text must read as a number or every text as a Guid, unless a derived
            // property overrides that overload.
            return values == null ? SetFailure(typeof(IEnumerable<ResourceID>)) : Set(values.Select(id => id.ToString()).ToList().AsEnumerable());
        }

        public virtual VoidResult Add(IEnumerable<ResourceID> values)
        {
            return values == null ? SetFailure(typeof(IEnumerable<ResourceID>)) : Add(values.Select(id => id.ToString()).ToList().AsEnumerable());
        }

        public virtual VoidResult Remove(IEnumerable<ResourceID> values)
        {
            return values == null ? SetFailure(typeof(IEnumerable<ResourceID>)) : Remove(values.Select(id => id.ToString()).ToList().AsEnumerable());
        }

        public virtual VoidResult Set(Guid newValue) { return SetFailure(typeof(Guid)); }
        public virtual VoidResult Set(IEnumerable<Guid> values) { return SetFailure(typeof(IEnumerable<Guid>)); }
        public virtual VoidResult Add(IEnumerable<Guid> values) { return SetFailure(typeof(IEnumerable<Guid>)); }
        public virtual VoidResult Remove(IEnumerable<Guid> values) { return SetFailure(typeof(IEnumerable<Guid>)); }

        public virtual VoidResult Set(decimal newValue) { return SetFailure(typeof(decimal)); }
        public virtual VoidResult Set(IEnumerable<decimal> values) { return SetFailure(typeof(IEnumerable<decimal>)); }
        public virtual VoidResult Add(IEnumerable<decimal> values) { return SetFailure(typeof(IEnumerable<decimal>)); }
        public virtual VoidResult Remove(IEnumerable<decimal> values) { return SetFailure(typeof(IEnumerable<decimal>)); }

        /// <summary>
        /// Code-backed properties take bools and vectors through Set(object), which checks the
        /// type of their member.
        /// </summary>
        public virtual VoidResult Set(bool newValue) { return type == PropertyType.CODE_BACKED ? Set((object)newValue) : SetFailure(typeof(bool)); }

        /// <summary>
        /// Set(object) needs a typed target for every boxed primitive it recognizes. In this base,
        /// each of these integer and floating-point overloads fails until a derived property
        /// overrides it.
        /// </summary>
        public virtual VoidResult Set(byte newValue) { return SetFailure(typeof(byte)); }
        public virtual VoidResult Set(IEnumerable<byte> values) { return SetFailure(typeof(IEnumerable<byte>)); }
        public virtual VoidResult Add(IEnumerable<byte> values) { return SetFailure(typeof(IEnumerable<byte>)); }
        public virtual VoidResult Remove(IEnumerable<byte> values) { return SetFailure(typeof(IEnumerable<byte>)); }

        public virtual VoidResult Set(sbyte newValue) { return SetFailure(typeof(sbyte)); }
        public virtual VoidResult Set(IEnumerable<sbyte> values) { return SetFailure(typeof(IEnumerable<sbyte>)); }
        public virtual VoidResult Add(IEnumerable<sbyte> values) { return SetFailure(typeof(IEnumerable<sbyte>)); }
        public virtual VoidResult Remove(IEnumerable<sbyte> values) { return SetFailure(typeof(IEnumerable<sbyte>)); }

        public virtual VoidResult Set(ushort newValue) { return SetFailure(typeof(ushort)); }
        public virtual VoidResult Set(IEnumerable<ushort> values) { return SetFailure(typeof(IEnumerable<ushort>)); }
        public virtual VoidResult Add(IEnumerable<ushort> values) { return SetFailure(typeof(IEnumerable<ushort>)); }
        public virtual VoidResult Remove(IEnumerable<ushort> values) { return SetFailure(typeof(IEnumerable<ushort>)); }

        public virtual VoidResult Set(short newValue) { return SetFailure(typeof(short)); }
        public virtual VoidResult Set(IEnumerable<short> values) { return SetFailure(typeof(IEnumerable<short>)); }
        public virtual VoidResult Add(IEnumerable<short> values) { return SetFailure(typeof(IEnumerable<short>)); }
        public virtual VoidResult Remove(IEnumerable<short> values) { return SetFailure(typeof(IEnumerable<short>)); }

        public virtual VoidResult Set(uint newValue) { return SetFailure(typeof(uint)); }
        public virtual VoidResult Set(IEnumerable<uint> values) { return SetFailure(typeof(IEnumerable<uint>)); }
        public virtual VoidResult Add(IEnumerable<uint> values) { return SetFailure(typeof(IEnumerable<uint>)); }
        public virtual VoidResult Remove(IEnumerable<uint> values) { return SetFailure(typeof(IEnumerable<uint>)); }

        public virtual VoidResult Set(int newValue) { return SetFailure(typeof(int)); }
        public virtual VoidResult Set(IEnumerable<int> values) { return SetFailure(typeof(IEnumerable<int>)); }
        public virtual VoidResult Add(IEnumerable<int> values) { return SetFailure(typeof(IEnumerable<int>)); }
        public virtual VoidResult Remove(IEnumerable<int> values) { return SetFailure(typeof(IEnumerable<int>)); }

        public virtual VoidResult Set(ulong newValue) { return SetFailure(typeof(ulong)); }
        public virtual VoidResult Set(IEnumerable<ulong> values) { return SetFailure(typeof(IEnumerable<ulong>)); }
        public virtual VoidResult Add(IEnumerable<ulong> values) { return SetFailure(typeof(IEnumerable<ulong>)); }
        public virtual VoidResult Remove(IEnumerable<ulong> values) { return SetFailure(typeof(IEnumerable<ulong>)); }

        public virtual VoidResult Set(long newValue) { return SetFailure(typeof(long)); }
        public virtual VoidResult Set(IEnumerable<long> values) { return SetFailure(typeof(IEnumerable<long>)); }
        public virtual VoidResult Add(IEnumerable<long> values) { return SetFailure(typeof(IEnumerable<long>)); }
        public virtual VoidResult Remove(IEnumerable<long> values) { return SetFailure(typeof(IEnumerable<long>)); }

        public virtual VoidResult Set(float newValue) { return SetFailure(typeof(float)); }
        public virtual VoidResult Set(IEnumerable<float> values) { return SetFailure(typeof(IEnumerable<float>)); }
        public virtual VoidResult Add(IEnumerable<float> values) { return SetFailure(typeof(IEnumerable<float>)); }
        public virtual VoidResult Remove(IEnumerable<float> values) { return SetFailure(typeof(IEnumerable<float>)); }

        public virtual VoidResult Set(double newValue) { return SetFailure(typeof(double)); }
        public virtual VoidResult Set(IEnumerable<double> values) { return SetFailure(typeof(IEnumerable<double>)); }
        public virtual VoidResult Add(IEnumerable<double> values) { return SetFailure(typeof(IEnumerable<double>)); }
        public virtual VoidResult Remove(IEnumerable<double> values) { return SetFailure(typeof(IEnumerable<double>)); }

        /// <summary>
        /// As with Set(bool), only a code-backed property routes the vector on through Set(object);
        /// any other property fails.
        /// </summary>
        public virtual VoidResult Set(Vector2 newValue) { return type == PropertyType.CODE_BACKED ? Set((object)newValue) : SetFailure(typeof(Vector2)); }
        public virtual VoidResult Set(Vector3 newValue) { return type == PropertyType.CODE_BACKED ? Set((object)newValue) : SetFailure(typeof(Vector3)); }
        public virtual VoidResult Set(IEnumerable<Vector2> newValue) { return type == PropertyType.CODE_BACKED ? Set((object)newValue) : SetFailure(typeof(IEnumerable<Vector2>)); }

        #endregion
    }
}
