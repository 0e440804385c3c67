/*
 * Declares the contract for a named property whose value is read and written through per-type
 * overloads, each reporting its outcome as a Result or VoidResult. A property holds either one
 * value or a set, shown by IsSetOfValues: single values are replaced with Set, and sets are also
 * changed with Add and Remove. The property also raises change notifications, and its MetaData and
 * Type describe where and how the value is kept.
 */
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace RENNOTIX.Tools.Repository.Core
{
    public interface IProperty : INotifyPropertyChanged
    {
        string Name { get; }
        /// <summary>
        /// Untyped current value; the ValueAs methods below return it as a requested type, wrapped
        /// in a Result that can carry a failure instead.
        /// </summary>
        Object Value { get; }
        /// <summary>
        /// Tells whether the value lives in code or in data; see PropertyType.
        /// </summary>
        PropertyType Type { get; }
        Type ValueType { get; }
        /// <summary>
        /// Marks a property holding a set of values, the case the Add, Remove and ValueAsSet
        /// members are declared for.
        /// </summary>
        bool IsSetOfValues { get; }
        bool IsDefaultValue { get; }
        PropertyMetaData MetaData { get; }

        /// <summary>
        /// Generic read: the caller names the type it needs and gets a Result with either the value
        /// or a failure.
        /// </summary>
        Result<T_REQUIRED> ValueAs<T_REQUIRED>();
        VoidResult Set( Object newValue );
        Result<IEnumerable<Object>> ValueAsSet();
        /// <summary>
        /// Add and Remove take a single object here, while the typed overloads below take whole
        /// sequences.
        /// </summary>
        VoidResult Add( Object newValue );
        VoidResult Remove( Object value );

        /// <summary>
        /// Set(string) replaces the value, while the sequence forms replace, extend or shrink a set
        /// of strings.
        /// </summary>
        VoidResult Set(string newValue);
        VoidResult Set(IEnumerable<String> values);
        VoidResult Add(IEnumerable<String> values);
        VoidResult Remove(IEnumerable<String> values);
        Result<String> ValueAsString();
        Result<IEnumerable<String>> ValueAsSetOfString();

        VoidResult Set(Guid newValue);
        VoidResult Set(IEnumerable<Guid> values);
        VoidResult Add(IEnumerable<Guid> values);
        VoidResult Remove(IEnumerable<Guid> values);
        Result<Guid> ValueAsGuid();
        Result<IEnumerable<Guid>> ValueAsSetOfGuid();

        /// <summary>
        /// ResourceID values can be both set and read; the runtime IDs below can only be read.
        /// </summary>
        VoidResult Set(ResourceID newValue);
        VoidResult Set(IEnumerable<ResourceID> values);
        VoidResult Add(IEnumerable<ResourceID> values);
        VoidResult Remove(IEnumerable<ResourceID> values);
        Result<ResourceID> ValueAsResourceID();
        Result<IEnumerable<ResourceID>> ValueAsSetOfResourceID();

        /// <summary>
        /// Takes a platform name, unlike the next method, so the runtime ID is requested for that
        /// named platform.
        /// </summary>
        Result<RuntimeResourceID> ValueAsPlatformSpecificRuntimeResourceID(String platform);
        Result<RuntimeResourceID> ValueAsRuntimeResourceID();
        Result<IEnumerable<RuntimeResourceID>> ValueAsSetOfRuntimeResourceID();

        /// <summary>
        /// Numbers are read back only as decimal; the integer and floating-point overloads below
        /// have setters but no getter of their own.
        /// </summary>
        VoidResult Set(decimal newValue);
        VoidResult Set(IEnumerable<decimal> values);
        VoidResult Add(IEnumerable<decimal> values);
        VoidResult Remove(IEnumerable<decimal> values);
        Result<decimal> ValueAsNumber();
        Result<IEnumerable<decimal>> ValueAsSetOfNumber();

        /// <summary>
        /// Booleans have only single-value forms, with no set variant.
        /// </summary>
        VoidResult Set(Boolean newValue);
        Result<Boolean> ValueAsBool();

        VoidResult Set(Byte newValue);
        VoidResult Set(IEnumerable<Byte> values);
        VoidResult Add(IEnumerable<Byte> values);
        VoidResult Remove(IEnumerable<Byte> values);

        VoidResult Set(SByte newValue);
        VoidResult Set(IEnumerable<SByte> values);
        VoidResult Add(IEnumerable<SByte> values);
        VoidResult Remove(IEnumerable<SByte> values);

        VoidResult Set(UInt16 newValue);
        VoidResult Set(IEnumerable<UInt16> values);
        VoidResult Add(IEnumerable<UInt16> values);
        VoidResult Remove(IEnumerable<UInt16> values);

        VoidResult Set(Int16 newValue);
        VoidResult Set(IEnumerable<Int16> values);
        VoidResult Add(IEnumerable<Int16> values);
        VoidResult Remove(IEnumerable<Int16> values);

        VoidResult Set(UInt32 newValue);
        VoidResult Set(IEnumerable<UInt32> values);
        VoidResult Add(IEnumerable<UInt32> values);
        VoidResult Remove(IEnumerable<UInt32> values);

        VoidResult Set(Int32 newValue);
        VoidResult Set(IEnumerable<Int32> values);
        VoidResult Add(IEnumerable<Int32> values);
        VoidResult Remove(IEnumerable<Int32> values);

        VoidResult Set(UInt64 newValue);
        VoidResult Set(IEnumerable<UInt64> values);
        VoidResult Add(IEnumerable<UInt64> values);
        VoidResult Remove(IEnumerable<UInt64> values);

        VoidResult Set(Int64 newValue);
        VoidResult Set(IEnumerable<Int64> values);
        VoidResult Add(IEnumerable<Int64> values);
        VoidResult Remove(IEnumerable<Int64> values);

        VoidResult Set(Single newValue);
        VoidResult Set(IEnumerable<Single> values);
        VoidResult Add(IEnumerable<Single> values);
        VoidResult Remove(IEnumerable<Single> values);

        VoidResult Set(Double newValue);
        VoidResult Set(IEnumerable<Double> values);
        VoidResult Add(IEnumerable<Double> values);
        VoidResult Remove(IEnumerable<Double> values);

        /// <summary>
        /// Vector2 and Vector3 are single values; only Vector2 also has a sequence form, read back
        /// as an array.
        /// </summary>
        VoidResult Set( Vector2 newValue );
        Result<Vector2> ValueAsVector2();
        VoidResult Set(Vector3 newValue);
        Result<Vector3> ValueAsVector3();

        VoidResult Set( IEnumerable<Vector2> newValue );
        Result<IEnumerable<Vector2>> ValueAsArrayOfVector2();

        /// <summary>
        /// No setter is named for integer arrays; the Int32 sequence overloads above are the ones
        /// taking integers.
        /// </summary>
        Result<IEnumerable<Int32>> ValueAsArrayOfInt();
    }
}
