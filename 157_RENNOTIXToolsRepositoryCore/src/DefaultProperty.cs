using System;
using System.Collections.Generic;
using System.ComponentModel;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.Repository.Core
{
    /// <summary>
    /// A property, part of a <see cref="PropertyHolder"/>, that has been given a default value.
    /// Setting values on this <see cref="IProperty"/> will never register new properties within
    /// the <see cref="PropertyHolder"/>, instead the modification of the value will be stored within
    /// the <see cref="PropertyHolder"/> when it it committed using <see cref="IRepository.Commit"/>
    /// </summary>
    internal sealed class DefaultProperty : IProperty, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised when the value of the property changes
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The default value of the <see cref="DefaultProperty"/>. This will always point
        /// at the <see cref="IDataBackedProperty"/> which is within the <see cref="PropertyHolder"/>.
        /// </summary>
        private readonly IDataBackedProperty defaultProperty;

        /// <summary>
        /// The holder the parent property will store changes in once they are committed
        /// </summary>
        private readonly PropertyHolder holder;

        /// <summary>
        /// Non-default value of the <see cref="DefaultProperty"/>. This will point to a separate property
        /// with its own value once the property's value has been locally modified. The <see cref="PropertyHolder"/>
        /// will only ever contain the <see cref="defaultProperty"/> even if the <see cref="DefaultProperty"/> is pointing
        /// at a non-default value.
        /// </summary>
        private IDataBackedProperty nonDefaultProperty;

        /// <summary>
        /// Is this <see cref="DefaultProperty"/>'s value the default value? Once modified on this <see cref="DefaultProperty"/>,
        /// this value will be set to false.
        /// </summary>
        public bool IsDefaultValue
        {
            // A null nonDefaultProperty is the only marker of the default state. Setting or
            // clearing that field is what flips this flag.
            get { return nonDefaultProperty == null; }
        }

        /// <summary>
        /// Constructs a <see cref="DefaultProperty"/> that is tied to <paramref name="holder"/>.
        /// </summary>
        /// <param name="encapsulatedProperty">The default value of this <see cref="DefaultProperty"/></param>
        /// <param name="holder">The holder this <see cref="DefaultProperty"/> is tied to</param>
        public DefaultProperty(DefaultProperty encapsulatedProperty, PropertyHolder holder)
            : this(encapsulatedProperty.ReadProperty, holder)
        {
        }

        /// <summary>
        /// Constructs a <see cref="DefaultProperty"/> that is tied to <paramref name="holder"/>.
        /// </summary>
        /// <param name="encapsulatedProperty">The default value of this <see cref="DefaultProperty"/></param>
        /// <param name="holder">The holder this <see cref="DefaultProperty"/> is tied to</param>
        public DefaultProperty(IDataBackedProperty encapsulatedProperty, PropertyHolder holder)
        {
            // Both arguments are required. defaultProperty is readonly and is never reassigned, so
            // the default a reset returns to stays fixed for the object's lifetime.
            G2Debug.AssertNoneNull(encapsulatedProperty, holder);
            defaultProperty = encapsulatedProperty;
            // The holder receives the copy on the first change and performs resets. It is never
            // replaced.
            this.holder = holder;
        }

        /// <summary>
        /// Resets all values modified on this property and syncs this property's value back to the default state.
        /// </summary>
        /// <returns>
        /// Success: reset the value back to the default
        /// Failure: the property could not be reset back to the default state
        /// </returns>
        public VoidResult ResetToDefault()
        {
            // The holder is reset first. Local state is cleared only if the holder reports
            // success. On failure the copy stays in place, IsDefaultValue stays false and reads
            // keep returning the modified value.
            var result = holder.ResetPropertyToDefault( Name );
            if( result.HasSucceeded )
            {
                // With the copy dropped, reads fall back to defaultProperty. The next successful
                // write clones the default again and registers a new copy.
                nonDefaultProperty = null;
                // Raise the default flag change before the value change, the same order used when
                // a copy is first created.
                OnPropertyChanged( PropertyNames.IS_DEFAULT_VALUE );
                RaiseValueChanged();
            }
            return result;
        }

        /// <summary>
        /// Name of the property
        /// </summary>
        public string Name
        {
            // Name and the other descriptive properties are also taken from ReadProperty, so they
            // come from the copy once one exists. AddNondefaultProperty and the holder reset both
            // look the property up by this name.
            get { return ReadProperty.Name; }
        }

        /// <summary>
        /// Category the property falls in. This determines what <see cref="TrySet"/>, <see cref="TrySetAll"/>, could potentially fail with
        /// </summary>
        public PropertyType Type
        {
            get { return ReadProperty.Type; }
        }

        /// <summary>
        /// Type the property represents
        /// </summary>
        public Type ValueType
        {
            get { return ReadProperty.ValueType; }
        }

        /// <summary>
        /// Value of the property
        /// </summary>
        public object Value
        {
            // Before the first change this returns the shared default's value. After it, this
            // returns the copy's value, until ResetToDefault succeeds.
            get { return ReadProperty.Value; }
        }

        /// <summary>
        /// Is this property a set of values instead of a single value
        /// </summary>
        public bool IsSetOfValues
        {
            get { return ReadProperty.IsSetOfValues; }
        }

        /// <summary>
        /// Additional data associated with a property
        /// </summary>
        public PropertyMetaData MetaData
        {
            get { return ReadProperty.MetaData; }
        }

        /// <summary>
        /// All value accessors below forward to ReadProperty. They reflect the modified copy once
        /// one exists and the shared default otherwise, and none of them creates a copy.
        /// </summary>
        public Result<T_REQUIRED> ValueAs<T_REQUIRED>()
        {
            return ReadProperty.ValueAs<T_REQUIRED>();
        }

        public Result<string> ValueAsString()
        {
            return ReadProperty.ValueAsString();
        }

        public Result<IEnumerable<string>> ValueAsSetOfString()
        {
            return ReadProperty.ValueAsSetOfString();
        }

        public Result<Guid> ValueAsGuid()
        {
            return ReadProperty.ValueAsGuid();
        }

        public Result<IEnumerable<Guid>> ValueAsSetOfGuid()
        {
            return ReadProperty.ValueAsSetOfGuid();
        }

        public Result<ResourceID> ValueAsResourceID()
        {
            return ReadProperty.ValueAsResourceID();
        }

        public Result<IEnumerable<ResourceID>> ValueAsSetOfResourceID()
        {
            return ReadProperty.ValueAsSetOfResourceID();
        }

        public Result<RuntimeResourceID> ValueAsRuntimeResourceID()
        {
            return ReadProperty.ValueAsRuntimeResourceID();
        }

        public Result<IEnumerable<RuntimeResourceID>> ValueAsSetOfRuntimeResourceID()
        {
            return ReadProperty.ValueAsSetOfRuntimeResourceID();
        }

        public Result<decimal> ValueAsNumber()
        {
            return ReadProperty.ValueAsNumber();
        }

        public Result<IEnumerable<decimal>> ValueAsSetOfNumber()
        {
            return ReadProperty.ValueAsSetOfNumber();
        }

        public Result<bool> ValueAsBool()
        {
            return ReadProperty.ValueAsBool();
        }

        public Result<IEnumerable<object>> ValueAsSet()
        {
            return ReadProperty.ValueAsSet();
        }

        public Result<Vector2> ValueAsVector2()
        {
            return ReadProperty.ValueAsVector2();
        }

        public Result<Vector3> ValueAsVector3()
        {
            return ReadProperty.ValueAsVector3();
        }

        public Result<IEnumerable<Vector2>> ValueAsArrayOfVector2()
        {
            return ReadProperty.ValueAsArrayOfVector2();
        }

        public Result<IEnumerable<int>> ValueAsArrayOfInt()
        {
            return ReadProperty.ValueAsArrayOfInt();
        }

        public Result<RuntimeResourceID> ValueAsPlatformSpecificRuntimeResourceID( string platform )
        {
            return ReadProperty.ValueAsPlatformSpecificRuntimeResourceID( platform );
        }

        public VoidResult Set( object newValue )
        {
            // Every Set, Add and Remove overload below routes through ManipulateWriteProperty. The
            // first one that succeeds creates the copy and registers it, and a failed one leaves
            // the property in its default state.
            return ManipulateWriteProperty( p => p.Set( newValue ) );
        }

        public VoidResult Add( object newValue )
        {
            return ManipulateWriteProperty( p => p.Add( newValue ) );
        }

        public VoidResult Remove( object valueToRemove )
        {
            return ManipulateWriteProperty( p => p.Remove( valueToRemove ) );
        }

        public VoidResult Set( string newValue )
        {
            return ManipulateWriteProperty( p => p.Set( newValue ) );
        }

        public VoidResult Set( IEnumerable<string> values )
        {
            return ManipulateWriteProperty( p => p.Set( values ) );
        }

        public VoidResult Add( IEnumerable<string> values )
        {
            return ManipulateWriteProperty( p => p.Add( values ) );
        }

        public VoidResult Remove( IEnumerable<string> values )
        {
            return ManipulateWriteProperty( p => p.Remove( values ) );
        }

        public VoidResult Set( Guid newValue )
        {
            return ManipulateWriteProperty( p => p.Set( newValue ) );
        }

        public VoidResult Set( IEnumerable<Guid> values )
        {
            return ManipulateWriteProperty( p => p.Set( values ) );
        }

        public VoidResult Add( IEnumerable<Guid> values )
        {
            return ManipulateWriteProperty( p => p.Add( values ) );
        }

        public VoidResult Remove( IEnumerable<Guid> values )
        {
            return ManipulateWriteProperty( p => p.Remove( values ) );
        }

        public VoidResult Set( ResourceID newValue )
        {
            return ManipulateWriteProperty( p => p.Set( newValue ) );
        }

        public VoidResult Set( IEnumerable<ResourceID> values )
        {
            return ManipulateWriteProperty( p => p.Set( values ) );
        }

        public VoidResult Add( IEnumerable<ResourceID> values )
        {
            return ManipulateWriteProperty( p => p.Add( values ) );
        }

        public VoidResult Remove( IEnumerable<ResourceID> values )
        {
            return ManipulateWriteProperty( p => p.Remove( values ) );
        }

        /// <summary>
        /// Sets this property's value to newValue
        /// </summary>
        /// <param name="newValue">New value for this property</param>
        public VoidResult Set( decimal newValue )
        {
            return ManipulateWriteProperty( p => p.Set( newValue ) );
        }

        /// <summary>
        /// Sets this property's value to values (overrides any added values).
        /// This has the effect of setting this property into a set of values.
        /// </summary>
        /// <param name="values">New values that should be associated with this property</param>
        /// <returns>
        /// True if values could be set on this DefaultProperty, false otherwise
        /// </returns>
        public VoidResult Set( IEnumerable<decimal> values )
        {
            return ManipulateWriteProperty( p => p.Set( values ) );
        }

        /// <summary>
        /// Adds the values from the set newValue to the values already associated with this property. Iff not, values will be moved into a set.
        /// </summary>
        /// <param name="values">New values that should be associated with this property</param>
        public VoidResult Add( IEnumerable<decimal> values )
        {
            return ManipulateWriteProperty( p => p.Add( values ) );
        }

        /// <summary>
        /// Removes the values in the set valuesToRemove from this property
        /// </summary>
        /// <param name="values">Values that need to be removed from this property</param>
        public VoidResult Remove( IEnumerable<decimal> values )
        {
            return ManipulateWriteProperty( p => p.Remove( values ) );
        }

        /// <summary>
        /// Sets this property's value to newValue
        /// </summary>
        /// <param name="newValue">New value for this property</param>
        public VoidResult Set( bool newValue )
        { 
            return ManipulateWriteProperty( p => p.Set( newValue ) );
        }

        /// <summary>
        /// Sets this property's value to newValue
        /// </summary>
        /// <param name="newValue">New value for this property</param>
        public VoidResult Set( byte newValue )
        {
            return ManipulateWriteProperty( p => p.Set( newValue ) );
        }

        /// <summary>
        /// Sets this property's value to values (overrides any added values).
        /// This has the effect of setting this property into a set of values.
        /// </summary>
        /// <param name="values">New values that should be associated with this property</param>
        /// <returns>
        /// True if values could be set on this DefaultProperty, false otherwise
        /// </returns>
        public VoidResult Set( IEnumerable<byte> values )
        {
            return ManipulateWriteProperty( p => p.Set( values ) );
        }

        /// <summary>
        /// Adds the values from the set newValue to the values already associated with this property. Iff not, values will be moved into a set.
        /// </summary>
        /// <param name="values">New values that should be associated with this property</param>
        public VoidResult Add( IEnumerable<byte> values )
        {
            return ManipulateWriteProperty( p => p.Add( values ) );
        }

        /// <summary>
        /// Removes the values in the set valuesToRemove from this property
        /// </summary>
        /// <param name="values">Values that need to be removed from this property</param>
        public VoidResult Remove( IEnumerable<byte> values )
        {
            return ManipulateWriteProperty( p => p.Remove( values ) );
        }

        /// <summary>
        /// Sets this property's value to newValue
        /// </summary>
        /// <param name="newValue">New value for this property</param>
        public VoidResult Set( sbyte newValue )
        {
            return ManipulateWriteProperty( p => p.Set( newValue ) );
        }

        /// <summary>
        /// Sets this property's value to values (overrides any added values).
        /// This has the effect of setting this property into a set of values.
        /// </summary>
        /// <param name="values">New values that should be associated with this property</param>
        /// <returns>
        /// True if values could be set on this DefaultProperty, false otherwise
        /// </returns>
        public VoidResult Set( IEnumerable<sbyte> values )
        {
            return ManipulateWriteProperty( p => p.Set( values ) );
        }

        /// <summary>
        /// Adds the values from the set newValue to the values already associated with this property. Iff not, values will be moved into a set.
        /// </summary>
        /// <param name="values">New values that should be associated with this property</param>
        public VoidResult Add( IEnumerable<sbyte> values )
        {
            return ManipulateWriteProperty( p => p.Add( values ) );
        }

        /// <summary>
        /// Removes the values in the set valuesToRemove from this property
        /// </summary>
        /// <param name="values">Values that need to be removed from this property</param>
        public VoidResult Remove( IEnumerable<sbyte> values )
        {
            return ManipulateWriteProperty( p => p.Remove( values ) );
        }

        /// <summary>
        /// Sets this property's value to newValue
        /// </summary>
        /// <param name="newValue">New value for this property</param>
        public VoidResult Set( ushort newValue )
        {
            return ManipulateWriteProperty( p => p.Set( newValue ) );
        }

        /// <summary>
        /// Sets this property's value to values (overrides any added values).
        /// This has the effect of setting this property into a set of values.
        /// </summary>
        /// <param name="values">New values that should be associated with this property</param>
        /// <returns>
        /// True if values could be set on this DefaultProperty, false otherwise
        /// </returns>
        public VoidResult Set( IEnumerable<ushort> values )
        {
            return ManipulateWriteProperty( p => p.Set( values ) );
        }

        /// <summary>
        /// Adds the values from the set newValue to the values already associated with this property. Iff not, values will be moved into a set.
        /// </summary>
        /// <param name="values">New values that should be associated with this property</param>
        public VoidResult Add( IEnumerable<ushort> values )
        {
            return ManipulateWriteProperty( p => p.Add( values ) );
        }

        /// <summary>
        /// Removes the values in the set valuesToRemove from this property
        /// </summary>
        /// <param name="values">Values that need to be removed from this property</param>
        public VoidResult Remove( IEnumerable<ushort> values )
        {
            return ManipulateWriteProperty( p => p.Remove( values ) );
        }

        /// <summary>
        /// Sets this property's value to newValue
        /// </summary>
        /// <param name="newValue">New value for this property</param>
        public VoidResult Set( short newValue )
        {
            return ManipulateWriteProperty( p => p.Set( newValue ) );
        }

        /// <summary>
        /// Sets this property's value to values (overrides any added values).
        /// This has the effect of setting this property into a set of values.
        /// </summary>
        /// <param name="values">New values that should be associated with this property</param>
        /// <returns>
        /// True if values could be set on this DefaultProperty, false otherwise
        /// </returns>
        public VoidResult Set( IEnumerable<short> values )
        {
            return ManipulateWriteProperty( p => p.Set( values ) );
        }

        /// <summary>
        /// Adds the values from the set newValue to the values already associated with this property. Iff not, values will be moved into a set.
        /// </summary>
        /// <param name="values">New values that should be associated with this property</param>
        public VoidResult Add( IEnumerable<short> values )
        {
            return ManipulateWriteProperty( p => p.Add( values ) );
        }

        /// <summary>
        /// Removes the values in the set valuesToRemove from this property
        /// </summary>
        /// <param name="values">Values that need to be removed from this property</param>
        public VoidResult Remove( IEnumerable<short> values )
        {
            return ManipulateWriteProperty( p => p.Remove( values ) );
        }

        /// <summary>
        /// Sets this property's value to newValue
        /// </summary>
        /// <param name="newValue">New value for this property</param>
        public VoidResult Set( uint newValue )
        {
            return ManipulateWriteProperty( p => p.Set( newValue ) );
        }

        /// <summary>
        /// Sets this property's value to values (overrides any added values).
        /// This has the effect of setting this property into a set of values.
        /// </summary>
        /// <param name="values">New values that should be associated with this property</param>
        /// <returns>
        /// True if values could be set on this DefaultProperty, false otherwise
        /// </returns>
        public VoidResult Set( IEnumerable<uint> values )
        {
            return ManipulateWriteProperty( p => p.Set( values ) );
        }

        /// <summary>
        /// Adds the values from the set newValue to the values already associated with this property. Iff not, values will be moved into a set.
        /// </summary>
        /// <param name="values">New values that should be associated with this property</param>
        public VoidResult Add( IEnumerable<uint> values )
        {
            return ManipulateWriteProperty( p => p.Add( values ) );
        }

        /// <summary>
        /// Removes the values in the set valuesToRemove from this property
        /// </summary>
        /// <param name="values">Values that need to be removed from this property</param>
        public VoidResult Remove( IEnumerable<uint> values )
        {
            return ManipulateWriteProperty( p => p.Remove( values ) );
        }

        /// <summary>
        /// Sets this property's value to newValue
        /// </summary>
        /// <param name="newValue">New value for this property</param>
        public VoidResult Set( int newValue )
        {
            return ManipulateWriteProperty( p => p.Set( newValue ) );
        }

        /// <summary>
        /// Sets this property's value to values (overrides any added values).
        /// This has the effect of setting this property into a set of values.
        /// </summary>
        /// <param name="values">New values that should be associated with this property</param>
        /// <returns>
        /// True if values could be set on this DefaultProperty, false otherwise
        /// </returns>
        public VoidResult Set( IEnumerable<int> values )
        {
            return ManipulateWriteProperty( p => p.Set( values ) );
        }

        /// <summary>
        /// Adds the values from the set newValue to the values already associated with this property. Iff not, values will be moved into a set.
        /// </summary>
        /// <param name="values">New values that should be associated with this property</param>
        public VoidResult Add( IEnumerable<int> values )
        {
            return ManipulateWriteProperty( p => p.Add( values ) );
        }

        /// <summary>
        /// Removes the values in the set valuesToRemove from this property
        /// </summary>
        /// <param name="values">Values that need to be removed from this property</param>
        public VoidResult Remove( IEnumerable<int> values )
        {
            return ManipulateWriteProperty( p => p.Remove( values ) );
        }

        /// <summary>
        /// Sets this property's value to newValue
        /// </summary>
        /// <param name="newValue">New value for this property</param>
        public VoidResult Set( ulong newValue )
        {
            return ManipulateWriteProperty( p => p.Set( newValue ) );
        }

        /// <summary>
        /// Sets this property's value to values (overrides any added values).
        /// This has the effect of setting this property into a set of values.
        /// </summary>
        /// <param name="values">New values that should be associated with this property</param>
        /// <returns>
        /// True if values could be set on this DefaultProperty, false otherwise
        /// </returns>
        public VoidResult Set( IEnumerable<ulong> values )
        {
            return ManipulateWriteProperty( p => p.Set( values ) );
        }

        /// <summary>
        /// Adds the values from the set newValue to the values already associated with this property. Iff not, values will be moved into a set.
        /// </summary>
        /// <param name="values">New values that should be associated with this property</param>
        public VoidResult Add( IEnumerable<ulong> values )
        {
            return ManipulateWriteProperty( p => p.Add( values ) );
        }

        /// <summary>
        /// Removes the values in the set valuesToRemove from this property
        /// </summary>
        /// <param name="values">Values that need to be removed from this property</param>
        public VoidResult Remove( IEnumerable<ulong> values )
        {
            return ManipulateWriteProperty( p => p.Remove( values ) );
        }

        /// <summary>
        /// Sets this property's value to newValue
        /// </summary>
        /// <param name="newValue">New value for this property</param>
        public VoidResult Set( long newValue )
        {
            return ManipulateWriteProperty( p => p.Set( newValue ) );
        }

        /// <summary>
        /// Sets this property's value to values (overrides any added values).
        /// This has the effect of setting this property into a set of values.
        /// </summary>
        /// <param name="values">New values that should be associated with this property</param>
        /// <returns>
        /// True if values could be set on this DefaultProperty, false otherwise
        /// </returns>
        public VoidResult Set( IEnumerable<long> values )
        {
            return ManipulateWriteProperty( p => p.Set( values ) );
        }

        /// <summary>
        /// Adds the values from the set newValue to the values already associated with this property. Iff not, values will be moved into a set.
        /// </summary>
        /// <param name="values">New values that should be associated with this property</param>
        public VoidResult Add( IEnumerable<long> values )
        {
            return ManipulateWriteProperty( p => p.Add( values ) );
        }

        /// <summary>
        /// Removes the values in the set valuesToRemove from this property
        /// </summary>
        /// <param name="values">Values that need to be removed from this property</param>
        public VoidResult Remove( IEnumerable<long> values )
        {
            return ManipulateWriteProperty( p => p.Remove( values ) );
        }

        /// <summary>
        /// Sets this property's value to newValue
        /// </summary>
        /// <param name="newValue">New value for this property</param>
        public VoidResult Set( float newValue )
        {
            return ManipulateWriteProperty( p => p.Set( newValue ) );
        }

        /// <summary>
        /// Sets this property's value to values (overrides any added values).
        /// This has the effect of setting this property into a set of values.
        /// </summary>
        /// <param name="values">New values that should be associated with this property</param>
        /// <returns>
        /// True if values could be set on this DefaultProperty, false otherwise
        /// </returns>
        public VoidResult Set( IEnumerable<float> values )
        {
            return ManipulateWriteProperty( p => p.Set( values ) );
        }

        /// <summary>
        /// Adds the values from the set newValue to the values already associated with this property. Iff not, values will be moved into a set.
        /// </summary>
        /// <param name="values">New values that should be associated with this property</param>
        public VoidResult Add( IEnumerable<float> values )
        {
            return ManipulateWriteProperty( p => p.Add( values ) );
        }

        /// <summary>
        /// Removes the values in the set valuesToRemove from this property
        /// </summary>
        /// <param name="values">Values that need to be removed from this property</param>
        public VoidResult Remove( IEnumerable<float> values )
        {
            return ManipulateWriteProperty( p => p.Remove( values ) );
        }

        /// <summary>
        /// Sets this property's value to newValue
        /// </summary>
        /// <param name="newValue">New value for this property</param>
        public VoidResult Set( double newValue )
        {
            return ManipulateWriteProperty( p => p.Set( newValue ) );
        }

        /// <summary>
        /// Sets this property's value to values (overrides any added values).
        /// This has the effect of setting this property into a set of values.
        /// </summary>
        /// <param name="values">New values that should be associated with this property</param>
        /// <returns>
        /// True if values could be set on this DefaultProperty, false otherwise
        /// </returns>
        public VoidResult Set( IEnumerable<double> values )
        {
            return ManipulateWriteProperty( p => p.Set( values ) );
        }

        /// <summary>
        /// Adds the values from the set newValue to the values already associated with this property. Iff not, values will be moved into a set.
        /// </summary>
        /// <param name="values">New values that should be associated with this property</param>
        public VoidResult Add( IEnumerable<double> values )
        {
            return ManipulateWriteProperty( p => p.Add( values ) );
        }

        /// <summary>
        /// Removes the values in the set valuesToRemove from this property
        /// </summary>
        /// <param name="values">Values that need to be removed from this property</param>
        public VoidResult Remove( IEnumerable<double> values )
        {
            return ManipulateWriteProperty( p => p.Remove( values ) );
        }

        /// <summary>
        /// Sets this property's value to newValue
        /// </summary>
        /// <param name="newValue">New value for this property</param>
        public VoidResult Set( Vector2 newValue )
        {
            return ManipulateWriteProperty( p => p.Set( newValue ) );
        }

        /// <summary>
        /// Sets this property's value to newValue
        /// </summary>
        /// <param name="newValue">New value for this property</param>
        public VoidResult Set( Vector3 newValue )
        {
            return ManipulateWriteProperty( p => p.Set( newValue ) );
        }

        /// <summary>
        /// Sets this property's value to values (overrides any added values).
        /// This has the effect of setting this property into a set of values.
        /// </summary>
        /// <param name="newValue">New values that should be associated with this property</param>
        /// <returns>
        /// True if values could be set on this DefaultProperty, false otherwise
        /// </returns>
        public VoidResult Set( IEnumerable<Vector2> newValue )
        {
            return ManipulateWriteProperty( p => p.Set( newValue ) );
        }

        /// <summary>
        /// Manipulates the write property (a copy of defaultProperty) and updates the value of this property accordingly
        /// </summary>
        /// <param name="manipulation">
        /// Function which operates on the write property. This function will be known upon calling until the result of the function is known.
        /// </param>
        /// <returns>
        /// The result of the manipulation (<paramref name="manipulation"/>)
        /// </returns>
        private VoidResult ManipulateWriteProperty( Func<IProperty,VoidResult> manipulation )
        {
            // Checked only through the debug assertion. Each overload passes a non-null lambda
            // that forwards its own argument to the same-named member of the write property.
            G2Debug.AssertNotNull( manipulation );
            // Read WriteProperty exactly once per call. While the value is still the default,
            // every read of that getter returns a new clone. The copy that receives the
            // manipulation must be the same instance that is registered below. A second read would
            // register a fresh, unmodified clone and lose the change.
            var writeProperty = WriteProperty;
            var result = manipulation( writeProperty );
            // On failure, return before anything is registered or raised. A clone made for a
            // first, failed change is dropped, IsDefaultValue stays true, the holder is left
            // untouched and no PropertyChanged event fires.
            if( result.HasFailed ) { return result; }
            // Only the first successful change registers a copy with the holder. Later changes
            // alter nonDefaultProperty in place, and the holder already has it. For example, with
            // a default of 5: Set(7) clones the default, writes 7 into the clone and registers it.
            // Set(8) writes into that same copy. ResetToDefault then makes reads return 5 again.
            if( IsDefaultValue )
            {
                // Registration comes after the manipulation has succeeded, so the holder receives
                // the copy that already carries the new value.
                AddNondefaultProperty( writeProperty );
            }
            // This runs on every successful write, including writes into an existing copy. On a
            // first change it comes after the IsDefaultValue notification raised in
            // AddNondefaultProperty, so listeners see the default flag change before the value
            // change.
            RaiseValueChanged();
            return result;
        }

        /// <summary>
        /// Adds newProperty to the holder this <see cref="DefaultProperty"/> is tied to
        /// </summary>
        /// <param name="newProperty">Property to add through the <see cref="PropertyHolder"/></param>
        private void AddNondefaultProperty( IDataBackedProperty newProperty )
        {
            // The copy is added only if the holder has no property under that name yet. A refused
            // add does not stop the steps below.
            holder.AddProperties_Internal( EnumerableUtil.SingleValue( newProperty ), PropertyAddMode.ONLY_ADD_NON_EXISTING );
            // Read the property back from the holder by name instead of keeping newProperty.
            // nonDefaultProperty then refers to whatever instance the holder keeps under that
            // name, which is the one a later commit will see. If the holder still keeps the shared
            // default under that name, the copy itself is kept instead.
            var resultOfAccess = holder.AccessProperty( ReadProperty.Name );
            G2Debug.Assert( resultOfAccess.HasSucceeded );
            // The cast requires the holder to hand back an IDataBackedProperty for this name. Any
            // other implementation throws InvalidCastException here.
            var accessedProperty = (IDataBackedProperty)resultOfAccess.Payload;
            nonDefaultProperty = ReferenceEquals( accessedProperty, defaultProperty ) ? newProperty : accessedProperty;
            // nonDefaultProperty has just become non-null, so IsDefaultValue now reads false.
            // Bound views are told about that change here.
            OnPropertyChanged( PropertyNames.IS_DEFAULT_VALUE );
        }

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event on behalf of the value changing
        /// </summary>
        private void RaiseValueChanged()
        {
            // The string must match the Value property's name exactly. Otherwise bindings on Value
            // are not refreshed after a write or a reset.
            OnPropertyChanged( "Value" );
        }

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event
        /// </summary>
        /// <param name="propertyName"></param>
        private void OnPropertyChanged( string propertyName )
        {
            // When no handler is attached, no event is raised.
            if( PropertyChanged != null )
            {
                PropertyChanged( this, new PropertyChangedEventArgs( propertyName ) );
            }
        }

        /// <summary>
        /// If <see cref="nonDefaultProperty"/> exists, that is set as the value.
        /// Otherwise the defaultProperty itself is. If the default itself is set,
        /// defaultProperty will be copied and this value set to that copy.
        /// </summary>
        private IDataBackedProperty WriteProperty
        {
            // Nothing is ever written into defaultProperty. The first write goes to a new clone,
            // and every later write goes to the copy already kept in nonDefaultProperty. Because
            // the clone is not stored here, each read of this getter before the first successful
            // change makes a new copy.
            get { return nonDefaultProperty ?? defaultProperty.CloneTyped(); }
        }

        /// <summary>
        /// Returns the first valid property which can be read
        /// </summary>
        private IDataBackedProperty ReadProperty
        {
            // Reads never clone. They return the copy once a change has been made and the shared
            // default until then. A property that is only read therefore never registers anything
            // with the holder.
            get { return nonDefaultProperty ?? defaultProperty; }
        }

        /// <summary>
        /// Property names for INotifyPropertyChanged
        /// </summary>
        private static class PropertyNames
        {
            /// <summary>
            /// This must match the IsDefaultValue property's name exactly, so that views bound to
            /// that flag refresh when a copy is created or dropped.
            /// </summary>
            public const string IS_DEFAULT_VALUE = "IsDefaultValue";
        }
    }
}
