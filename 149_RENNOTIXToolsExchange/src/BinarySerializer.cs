/*
 * Turns an object graph into one byte packet whose data section mimics native memory layout, and
 * reads such packets back. Serialize clears per-call state and appends the root and everything
 * reachable from it to the shared buffer: structs are laid out field by field with alignment
 * padding, arrays get a 4-byte length in front, and references become 8-byte offsets to objects
 * appended separately. AssemblePacket then adds a 16-byte header and the rebase, identity and
 * custom-serializer sections. Deserialize parses the header and sections, copies the packet's
 * charset, endianness and alignment flags into the settings, and rebuilds the root from offset 0
 * of the data section. Every write and read goes through the single buffer field, which the packet
 * code points at one section after another, so those steps must run in the order shown. Type
 * layouts are computed once into ExtendedType records kept in two caches: one used while custom
 * serializers are active and one used while they are switched off.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using static RENNOTIX.Tools.G2Utility.DynamicCodeGeneration;


namespace RENNOTIX.Tools.Exchange
{
  /// <summary>
  /// Holds per-call state (buffer, offset maps, rebase set, maxAlignment) that SoftReset clears at
  /// the start of each Serialize and Deserialize, so one instance must not run two calls at once;
  /// type caches, settings and registered custom serializers persist across calls.
  /// </summary>
  public class BinarySerializer
  {
    /// <summary>
    /// Chunk guids written in front of the rebase and identity sections. ReadPacket treats any
    /// chunk carrying identitiesSectionGuid as the identity section before consulting custom
    /// serializers, so a custom section registered under that value would never reach its
    /// serializer.
    /// </summary>
    const int rebaseSectionGuid = 317433325;
    const int identitiesSectionGuid = 501379450;

    //////////////////
    // transformation utility functions

    #region pointer utility functions

    protected internal const int NULLPTR = -1;
    /// <summary>
    /// Equal to NULLPTR; InjectAt and OverrideAndInject read an offset of -1 as "place this as a
    /// new root" rather than "write into a slot already reserved".
    /// </summary>
    protected internal const int UNDETERMINED = -1;

    #endregion


    // block buffer for accumulating the serialized data
    AccumulationBuffer buffer;

    //////////////////
    // associated to the serialized output packet

    // stores biggest alignment encountered during the serialization
    // stored in the packet header
    int maxAlignment;


    //////////////////
    // serializer is capable of temporarily ignore custom serializers and handle the extraction "raw"

    // conditional variable indicating when to ignore custom serializers
    bool ignoreCustomSerializers;

    // currently active cache: either the cache with overridden types or the one with raw types
    // used to make this selection at cache access time without conditional checks
    Dictionary<Type, ExtendedType> extendedTypesCache;

    /// <summary>
    /// Memo for GetNameForType; never cleared, since a name depends only on the type and not on
    /// settings or custom serializers.
    /// </summary>
    Dictionary<Type, String> typeNameCache = new Dictionary<Type, String>();
    /// <summary>
    /// Memo for GetTypeFromName, used while reading identity sections.
    /// </summary>
    Dictionary<String, Type> typeFromStringCache = new Dictionary<String, Type>();

    #region serialization settings
    /// <summary>
    /// Default settings used when none are passed in. The object is held by reference:
    /// ChangeSettings stores the caller's instance, GetCurrentSettings hands it out, and ReadPacket
    /// overwrites its charset, endianness and alignment fields from every packet it reads.
    /// </summary>
    Settings settings = new Settings();

    public class Settings
    {
      /// <summary>
      /// Initial capacity of the data buffer created by SoftReset; 0 starts empty and lets
      /// AccumulationBuffer grow by doubling.
      /// </summary>
      public int averageOutputSize = 0;
      /// <summary>
      /// When true no padding is inserted anywhere: AlignmentOf returns 0 and ComputeLayoutPtr only
      /// skips the array length header, giving packed layouts.
      /// </summary>
      public bool ignoreAlignment = false;
      /// <summary>
      /// Makes InjectPointer record an offset-to-type entry for each pointee it writes;
      /// ExtractPointerFrom needs those entries to rebuild pointers whose declared type is object.
      /// </summary>
      public bool includeObjectIdentities = false;

      /// <summary>
      /// Decides whether primitives, ints and pointer offsets are byte-reversed on write and read,
      /// because BitConverter always works in platform order.
      /// </summary>
      public bool SameEndiannessAsCurrentPlatform => localEndianness == targetEndianness;

      public Endianness targetEndianness = Endianness.Little;
      /// <summary>
      /// Ansi writes chars as one byte and strings as null-terminated ASCII byte arrays; Unicode
      /// writes two-byte chars and null-terminated char arrays. Because it changes type sizes,
      /// switching it clears the type caches.
      /// </summary>
      public
        CharSet targetCharset = CharSet.Ansi;
      /// <summary>
      /// When true an object reached a second time is written once and later references point to
      /// the first copy, which also stops cycles through pointers; passes with custom serializers
      /// disabled, such as section writing, skip this check.
      /// </summary>
      public bool avoidDuplicates = true;
      /// <summary>
      /// When false RecordOffsetForRebasing records nothing, so no rebase section is produced.
      /// </summary>
      public bool includeRebasingInfo = true;

      /// <summary>
      /// Fixed when the Settings object is created, from BitConverter.IsLittleEndian.
      /// </summary>
      readonly Endianness localEndianness = BitConverter.IsLittleEndian ? Endianness.Little : Endianness.Big;
    }

    #endregion



    #region deserialization support

    /// <summary>
    /// Data-section offsets of slots that hold data-section offsets: every pointer slot, null ones
    /// included, plus fields marked NeedRebase. Written out sorted as the rebase section.
    /// </summary>
    HashSet<int> rebaseLocations = new HashSet<int>();
    /// <summary>
    /// Pointee offset to runtime type; filled by InjectPointer when identities are enabled and by
    /// ReadObjectIdentitiesSection when reading.
    /// </summary>
    Dictionary<int, Type> offsetToTypeMap = new Dictionary<int, Type>();

    /// object to offset map is used to avoid serializing the same object twice and to stop self references from looping.
    Dictionary<object, int> objectToOffsetMap = new Dictionary<object, int>();
    /// object to offset reversed mapping
    Dictionary<int, object> offsetToObjectMap = new Dictionary<int, object>();
    #endregion


    #region custom serializer registration


    // custom serializers extend the serializer functionality.
    // Each custom serializer can register for types it overrides (a type is associated with only one custom serializer);
    // the serializer overrides a type with a _wire_ type, used for the layout of that type in the packet.
    Set<ICustomSerializer> customSerializers = new Set<ICustomSerializer>();
    /// <summary>
    /// Keyed by the type, or by its generic type definition, because IsOverridable, OverrideType
    /// and GetExtendedType look up the definition. A type maps to one serializer; a second
    /// registration throws.
    /// </summary>
    Dictionary<Type, ICustomSerializer> customSerializerToOverride = new Dictionary<Type, ICustomSerializer>();

    // a custom serializer can declare to listen to notifications about roots:
    // this allows that serializer to inject additional custom data in the packet
    Set<ICustomSerializer> customSerializersToNotifyAboutRootObjects = new Set<ICustomSerializer>();

    // a custom serializer can declare to listen to notifications about leaves:
    // this allows that serializer to inject additional custom data in the packet
    Set<ICustomSerializer> customSerializersToNotifyAboutLeafObjects = new Set<ICustomSerializer>();

    // a custom serializer that writes custom data sections registers with the guid of its section
    Dictionary<int, ICustomSerializer> customSerializersWithCustomSections = new Dictionary<int, ICustomSerializer>();
    #endregion



    #region mutable types support
    // types whose size is not fixed; they are registered together with the custom serializer overriding them
    Set<Type> mutableTypes = new Set<Type>();
    #endregion
    #region extendedtype cache
    // caches related to automated analysis of exchange types
    Dictionary<Type,
               ExtendedType> overriddenTypesCache = new Dictionary<Type, ExtendedType>(),
             nonOverriddenTypesCache = new Dictionary<Type, ExtendedType>();
    #endregion

    #region API


    /// <summary>
    /// SoftReset also selects the active type cache, which must be set before any GetExtendedType
    /// call.
    /// </summary>
    public BinarySerializer()
    {
      SoftReset();
    }

    public BinarySerializer( Settings settings )
    {
      // The caller's object is kept, not copied, so later changes to it and the packet-driven
      // changes made by ReadPacket are shared.
      this.settings = settings;

      SoftReset();
    }


    /// Registers a custom serializer; the serializer registers itself for the types it overrides
    /// and for the notifications it needs during its initialization.
    public void RegisterCustomSerializer( ICustomSerializer customSerializer )
    {
      // Caches are dropped first because the new serializer's overrides change the sizes, wire
      // types and pointer decisions of types already analysed.
      ClearCaches();

      customSerializers.Add( customSerializer );

      // Initialize receives this serializer so the custom serializer can register its overrides,
      // notifications and section guid through the internal Register methods.
      customSerializer.Initialize( this );
    }


    /// serialization
    public void Serialize( object reference, Stream outputStream )
    {
      // Builds the whole packet in memory and writes it with one call; the stream is neither
      // flushed nor closed here.
      var serialized = Serialize( reference );

      outputStream.Write( serialized, 0, serialized.Length );
    }

    public byte[] Serialize( object reference )
    {
      // Clears per-call state so offsets, maps and maxAlignment from an earlier call do not leak
      // into this packet.
      SoftReset();

      foreach ( var customSerializer in customSerializers ) // notify serializers
        customSerializer.OnSerializationBegin();

      // The root's runtime type, not a declared one, decides its layout; a null root throws here.
      var type = reference.GetType();

      var extendedType = GetExtendedType( type );

      // The root is the first thing placed in the fresh buffer, so it lands at offset 0 (or just
      // after its length header if it is an array), which is where Deserialize starts reading.
      InjectRoot( reference, extendedType );

      foreach ( var customSerializer in customSerializers ) // notify serializers
        customSerializer.OnSerializationEnd();

      // Sections are added only after injection ends, because the rebase and identity tables are
      // filled during it.
      return AssemblePacket();
    }

    /// Utility method that outputs the length of the data section from the info embedded in the header.
    public static int ExtractDataSectionLength( byte[] buffer )
    {
      // Works without knowing the endianness, because the header stores this length byte by byte,
      // most significant first.
      return BinaryDataHeader.ExtractDataSectionLength( buffer );
    }


    /// deserialization
    public T Deserialize<T>( byte[] buffer )
    {
      return (T)Deserialize( typeof( T ), buffer );
    }
    public T Deserialize<T>( Stream inputStream )
    {
      return (T)Deserialize( typeof( T ), inputStream );
    }


    public object Deserialize( Type type, byte[] buffer )
    {
      // Clears per-call state, including offsetToTypeMap, which ReadPacket then refills from the
      // identity section.
      SoftReset();

      foreach ( var customSerializer in customSerializers ) // notify serializers
        customSerializer.OnDeserializationBegin();

      // Leaves buffer on the data section and the settings matching the packet's flags.
      ReadPacket( buffer );

      // The root was written first, so sequential extraction from 0 repeats the alignment steps
      // the writer took and finds it.
      int offsetPtr = 0;

      return ExtractSequential( type, ref offsetPtr );
    }

    public object Deserialize( Type type, Stream inputStream )
    {
      // Stream.Length is required, so the stream must support seeking. The loop reads that many
      // bytes from the current position and throws EndOfStreamException if the stream ends first,
      // as it does when the position is not at the start.
      var length = (int)inputStream.Length;
      var buffer = new byte[length];

      var read = 0;
      while ( read < length )
      {
        // Read may return fewer bytes than asked for, so the loop continues until the buffer is
        // full.
        var count = inputStream.Read( buffer, read, length - read );
        if ( count == 0 )
          throw new EndOfStreamException();
        read += count;
      }

      return Deserialize( type, buffer );
    }

    /// Change the current configuration of the serializer
    public void ChangeSettings( Settings newSettings )
    {
      // Only alignment and charset change computed sizes and layouts; endianness affects byte
      // order only at write and read time, so it needs no cache reset.
      if ( newSettings.ignoreAlignment != settings.ignoreAlignment ) // clear cache only if alignment settings is changed
      {
        ClearCaches();
      }

      // Char size (1 or 2 bytes) and the string wire type (byte[] or char[]) come from the
      // charset, so cached layouts would be wrong after a switch.
      if ( newSettings.targetCharset != settings.targetCharset ) // strings, chars and types containing them depend on the charset
      {
        ClearCaches();
      }

      // Stored by reference; a later ReadPacket may modify it.
      settings = newSettings;
    }

    /// Allows to query the current configuration of the serializer
    public Settings GetCurrentSettings()
    {
      // Returns the live object, not a copy; changing alignment or charset on it directly skips
      // the cache clearing done by ChangeSettings.
      return settings;
    }

    public static bool DataIsInBinaryFormat( byte[] buffer )
    {
      // Checks only the length and the four signature bytes; flags and section lengths are not
      // examined.
      return buffer.Length >= 16 && // BinaryDataHeader size
             buffer[0] == 'B' && buffer[1] == 'I' && buffer[2] == 'N' && buffer[3] == '1'; // BinaryDataHeader.Signature ("BIN1")
    }

    #endregion

    #region serialization

    /// <summary>
    /// Writes reference into a position already reserved inside a parent, or with offset -1 places
    /// it as a new root, and returns the offset used. Custom overrides and strings are tested
    /// before the primitive, pointer and composite cases, so a registered custom serializer always
    /// wins over the default layout of its type.
    /// </summary>
    int InjectAt(object reference, FieldInfo fieldInfo, ExtendedType xtype, int offset )
    {
      if ( offset == -1 ) // root
      {
        return InjectRoot( reference, xtype );
      }

      if ( xtype.isOverridable )
      {
        return OverrideAndInject(reference, fieldInfo, offset);
      }

      if ( xtype.isPrimitive )
      {
        // Leaves are written straight into the parent's reserved bytes; nothing is reserved here.
        var bytes = PrimitiveToBytes( reference );

        buffer.WriteBytes( bytes, offset );

        // Listeners hear about the leaf after its bytes are in place.
        OnSerializeLeaf( reference, xtype, offset ); // notify listeners

        return offset;
      }

      if ( xtype.isPointerType )
      {
        // Only the Pointer values made by GetEffectiveValue for pointer fields and elements reach
        // this branch.
        return InjectPointer( (Pointer)reference, offset );
      }

      if ( xtype.isClassOrStructOrEnum )
      {
        // Fields are visited in layout order; each lands at the parent offset plus the field
        // offset from GetFields. Example: a struct at 16 with a byte at 0 and an int at 4 puts the
        // int at 20.
        foreach ( var field in xtype.fields )
        {
          var fieldValue =
            field.GetEffectiveValue(reference);

          var fieldType =
                      field.effectiveType;

          // A field keeps effective type object only when a custom serializer overrides object,
          // since otherwise GetFields turns object fields into pointers. The static type object is
          // passed so that serializer is chosen whatever the value's runtime type is.
          if ( fieldType == typeof( object ) )
          {
            OverrideAndInject( fieldType, // pass type as static type info for overriding
                               field.info, // pass field info for custom serializer injection
                               fieldValue,
                               offset + field.offset );
          }
          else
          {
            // The value's runtime type picks its layout; for non-pointer fields GetEffectiveValue
            // has already required it to equal the declared type.
            CsInjectAt( fieldValue, field.info, offset + field.offset );
          }

          // Records the slot of a field marked NeedRebase; pointer slots are recorded separately
          // inside InjectPointer.
          if ( field.needRebasing ) // fields explicitly marked for rebasing
            RecordOffsetForRebasing( offset + field.offset );
        }

        return offset;
      }

      G2Debug.Fail( "unexpected" );
      return -1;
    }

    /// <summary>
    /// Uses the static type T for the layout, unlike CsInjectAt, which uses the runtime type; the
    /// packet-building code uses it for ints, int arrays, strings and the header.
    /// </summary>
    int Inject<T>( T reference )
    {
      var extendedType = GetExtendedType( typeof( T ) );

      return InjectRoot( reference, extendedType );
    }

    int InjectRoot( object reference, ExtendedType xtype )
    {
      // A null root produces no bytes; callers store NULLPTR in its place.
      if ( reference == null ) // represent NULLPTR
        return NULLPTR;


      int offset;

      // objectToOffsetMap compares keys with Equals, so two distinct objects that are equal, such
      // as two equal strings or boxed structs, also share one copy.
      if ( !ignoreCustomSerializers && settings.avoidDuplicates && objectToOffsetMap.TryGetValue( reference, out offset ) )
        return offset;


      if ( xtype.isArray )
      {
        offset = InjectArray( (System.Array)reference, xtype );
      }
      else if ( xtype.size == NULLPTR ) // size not fixed
      {
        // Variable-size types that are not arrays, such as strings and mutable custom types, are
        // placed by OverrideAndInject with offset -1, and the offset it returns becomes the root's
        // position; a string, for example, becomes a null-terminated array injected as its own
        // root.
        offset = OverrideAndInject(reference, (FieldInfo)null, -1);
      }
      else
      {
        // Padding up to the type's alignment is reserved first, then the object's bytes, which are
        // still zero at this point.
        offset = ReserveLayout( xtype.size, xtype.alignment, bytesForHeader: 0 );

        // Registered before the content is written, so a pointer back to this object met while
        // writing its fields finds this offset instead of recursing forever.
        if ( settings.avoidDuplicates && !ignoreCustomSerializers )
          objectToOffsetMap[reference] = offset;

        OnSerializeRoot( reference, xtype, offset ); // notify listeners

        // Fields are written into the block just reserved; nested pointees are appended after it,
        // so the block never moves.
        CsInjectAt( reference, null, offset ); // null: no field info for roots
      }

      // Repeated here for the variable-size path, where the position is known only after
      // OverrideAndInject returns; for strings this maps the string itself and not only its
      // temporary array.
      if ( settings.avoidDuplicates && !ignoreCustomSerializers )
      {
        objectToOffsetMap[reference] = offset;
      }

      return offset;
    }



    /// <summary>
    /// Fills the 8-byte pointer slot at offset, which the parent reserved earlier, and makes sure
    /// the pointee is present somewhere in the data section.
    /// </summary>
    int InjectPointer( Pointer pointer, int offset )
    {
      G2Debug.Assert( offset != UNDETERMINED );

      int referredOffset;

      if ( pointer.reference != null )
      {
        // A pointee already written is reused, and no identity entry is added for it here.
        if ( !ignoreCustomSerializers && settings.avoidDuplicates &&
             objectToOffsetMap.TryGetValue( pointer.reference, out referredOffset ) )
          ; // leave offset unchanged
        else
        {
          // pointeeType is the pointee's runtime type when the reference is not null (see
          // GetEffectiveValue), so a derived instance is written with its own layout.
          referredOffset =
            InjectRoot( pointer.reference, GetExtendedType( pointer.pointeeType ) );

          // Only pointees written on this path get an identity entry, keyed by the offset
          // InjectRoot returned.
          if ( !ignoreCustomSerializers && settings.includeObjectIdentities )
            offsetToTypeMap.Add( referredOffset, pointer.pointeeType );
        }
      }
      else
      {
        // A null reference is stored as -1, which ExtractPointerFrom turns back into null.
        referredOffset = NULLPTR;
      }

      // Widened to 8 bytes to match SizeOf(Pointer); -1 becomes eight 0xFF bytes.
      FastWriteInt( (long)referredOffset, offset );

      // Every pointer slot is recorded, including null ones that hold -1.
      RecordOffsetForRebasing( offset );

      return offset;
    }

    /// <summary>
    /// Places the array as a root and returns the offset of its first element; the element count
    /// sits in the 4 bytes just before it.
    /// </summary>
    int InjectArray( System.Array array, ExtendedType xtype )
    {
      var array_length = array.Length;

      const int bytes_holding_array_length = 4;

      // At least one byte is reserved, so an empty array still gets an offset of its own that no
      // other root shares. Example for int[3] with alignment at reserved size 5: the data start is
      // 12, the length goes at 8..11, the elements at 12..23, and 19 bytes are reserved.
      var offset =
        ReserveLayout( Math.Max( xtype.elemSize * array_length, 1 ),
                       xtype.arrayAlignment,
                       bytesForHeader: bytes_holding_array_length );

      FastWriteInt( array_length, offset - bytes_holding_array_length );

      // Mapped before the elements are written, so an element that points back to this array
      // reuses its offset.
      if ( settings.avoidDuplicates && !ignoreCustomSerializers )
        objectToOffsetMap[array] = offset;

      OnSerializeRoot( array, xtype, offset ); // notify listeners

      // Byte arrays are copied in one block, with no per-element leaf notifications.
      if ( xtype.isByteArray )
      {
        buffer.WriteBytes( (byte[])(object)array, offset );
      }
      else
      {
        for ( var i = 0 ; i < array_length ; ++i )
        {
          var elem = xtype.elemInfo.GetEffectiveValue(array, i);
          // Only object elements overridden by a custom serializer reach this branch; plain object
          // elements are pointers.
          if ( !xtype.elemInfo.isPointer && xtype.elemInfo.originalType == typeof( object ) )
          {
            OverrideAndInject( typeof( object ), // static type info
                               null, // no field to use
                               elem,
                               offset + i * xtype.elemSize );
          }
          else
          {
            // Each element uses its runtime type, and a null element of a non-pointer class type
            // throws from GetType. Pointer elements arrive wrapped in a Pointer struct and are
            // never null.
            InjectAt( elem,
                      null,
                      GetExtendedType( elem.GetType() ),
                      offset + i * xtype.elemSize );
          }
        }
      }

      return offset;
    }
    #endregion

    #region extraction


    T ExtractFrom<T>( int offset )
    {
      return (T)ExtractFrom( typeof( T ), offset );
    }

    object ExtractFrom( Type type, int offset )
    {
      var xtype = GetExtendedType( type );

      return ExtractFrom( xtype, offset );
    }

    /// <summary>
    /// Rebuilds a value from the fixed-layout bytes at offset in the current buffer; mutable types
    /// have no fixed layout and must not reach here.
    /// </summary>
    object ExtractFrom( ExtendedType xtype, int offset )
    {
      G2Debug.Assert( !xtype.isMutable );

      if ( xtype.isArray )
      {
        return ExtractArrayFrom( xtype, offset );
      }

      if ( xtype.isPrimitive )
      {
        // The size comes from SizeOf, so a char reads 1 or 2 bytes depending on the charset.
        var size = xtype.size;

        // note: cloning bytes here, as converting primitives may reverse the bytes in place
        var bytes = buffer.GetBytesArrayCopy( offset, size );

        return PrimitiveFromBytes( xtype.type, bytes );
      }

      if ( xtype.isOverridable )
      {
        // Strings and custom-overridden types are rebuilt from their wire layout at offset.
        return ExtractAndUnoverrideFrom( xtype.type, offset );
      }

      // allocate object and fill it with the deserialized fields values
      if ( xtype.isClassOrStructOrEnum )
      {
        // No constructor runs, so fields skipped by IgnoreField or NonSerialized keep default
        // values instead of whatever a constructor would set.
        var instance = FormatterServices.GetUninitializedObject( xtype.type );

        foreach ( var field in xtype.fields )
        {
          // Pointer fields read an 8-byte offset and follow it, using the declared field type;
          // other fields are rebuilt in place at the parent offset plus the field offset.
          var value = field.isPointer
                      ? ExtractPointerFrom( field.type, offset + field.offset )
                      : ExtractFrom( field.type, offset + field.offset );

          field.SetValue( instance, value );
        }

        return instance;
      }

      G2Debug.Fail( "unexpected" );
      return null;
    }

    /// <summary>
    /// offset is the first element; the count is read from the 4 bytes before it, where InjectArray
    /// wrote it.
    /// </summary>
    object ExtractArrayFrom( ExtendedType xtype, int offset )
    {
      const int bytes_holding_array_length = 4;

      var array_length =
        FastReadInt( offset - bytes_holding_array_length );

      if ( xtype.type == typeof( byte[] ) )
      {
        var array =
          buffer.GetBytesArrayCopy( offset, array_length );

        return array;
      }
      else
      {
        // The element type comes from the declared array type.
        var array =
          Array.CreateInstance( xtype.elemInfo.originalType,
                                array_length );

        for ( var i = 0 ; i < array_length ; ++i )
        {
          var element = xtype.elemInfo.isPointer
                        ? ExtractPointerFrom( xtype.elemInfo.originalType,
                                              offset + i * xtype.elemSize )
                        : ExtractFrom( xtype.elemInfo.originalType, offset + i * xtype.elemSize );

          array.SetValue( element, i );
        }

        return array;
      }
    }

    /// <summary>
    /// Reads an 8-byte slot and returns the object it refers to, or null for -1. The value is
    /// narrowed to int by FastReadInt64, which holds because data sections are byte arrays indexed
    /// by int.
    /// </summary>
    object ExtractPointerFrom( Type type, int offset )
    {
      var pointeeOffset = -1;

      // pointers are always stored as 64bit
      if ( typeof( long ) == typeof( long ) )
      {
        pointeeOffset = FastReadInt64( offset );
      }
      else
      {
        pointeeOffset = FastReadInt( offset ); // else 32bit
      }


      if ( pointeeOffset == -1 ) // null pointer
      {
        return null;
      }

      // Objects are looked up per pointee offset through offsetToObjectMap.GetValue, and the
      // lambda builds the object from the packet when needed, so several pointers to one offset
      // can share an instance.
      return offsetToObjectMap.GetValue( pointeeOffset,
                                         () =>
                                         {
                                           // A declared type of object carries no layout, so the
                                           // type recorded in the identity section is used;
                                           // packets written without includeObjectIdentities make
                                           // this throw.
                                           if ( type == typeof( object ) ) // no static type info:
                                                                           // retrieve the pointee type from packet
                                           {
                                             Type pointeeType;
                                             if (offsetToTypeMap.TryGetValue(pointeeOffset, out pointeeType))
                                             {
                                               return ExtractFrom(pointeeType, pointeeOffset);
                                             }

                                             throw new SerializationException("missing identity info");
                                           }

                                           // pointer is strongly typed, use the type of the specified field...
                                           return ExtractFrom( type, pointeeOffset );
                                         } );
    }


    T ExtractSequential<T>( ref int ptr )
    {
      return (T)ExtractSequential( typeof( T ), ref ptr );
    }

    /// <summary>
    /// Reads the next value from values packed one after another and moves ptr past it. It repeats
    /// the writer's alignment steps so it finds each value where ReserveLayout put it, and it uses
    /// the wire type for layout, so a string is stepped over as the byte[] or char[] it was written
    /// as.
    /// </summary>
    object ExtractSequential( Type type, ref int ptr )
    {
      var xtype = GetExtendedType( type );

      var wxtype = xtype.WireExtendedType;

      if ( wxtype.isArray )
      {
        // Same header placement as ReserveLayout, so ptr ends on the first element.
        ptr = ComputeLayoutPtr( ptr, wxtype.arrayAlignment, bytesForHeader: 4 );

        var instance = ExtractFrom( xtype, ptr );

        var array_length = FastReadInt( ptr - 4 );

        // Mirrors the one-byte minimum of InjectArray. Example: after an int at 0 (ptr 4), an Ansi
        // string "ab" is a 3-byte array with its length at 4..7 and data at 8..10, leaving ptr at
        // 11; the next int then aligns to 12.
        ptr += Math.Max( array_length * wxtype.elemSize, 1 );

        return instance;
      }

      var size = wxtype.size;
      if ( size != -1 )
      {
        var alignment = wxtype.alignment;

        ptr = ComputeLayoutPtr( ptr, alignment, bytesForHeader: 0 );

        var instance = ExtractFrom( xtype, ptr );
        ptr += size;

        return instance;
      }

      // Non-array types without a fixed size, i.e. mutable custom types, cannot be stepped over
      // because their length is not known here.
      throw new SerializationException( $"can't extract mutable types! {type}" );
    }
    #endregion



    ///// Custom serializer integration: callbacks used to notify serializers about events.
    void OnSerializeRoot( object reference, ExtendedType xtype, int offset ) // triggers notification to serializers interested in roots
    {
      // Skipped while custom serializers are disabled, so the section writing in AssemblePacket
      // raises no notifications.
      if ( !ignoreCustomSerializers && customSerializersToNotifyAboutRootObjects.Count > 0 )
      {
        foreach ( var customSerializer in customSerializersToNotifyAboutRootObjects )
          customSerializer.OnSerializationRoot( reference, offset );
      }
    }

    void OnSerializeLeaf( object reference, ExtendedType xtype, int offset ) // triggers notification to serializers interested in leaves
    {
      if ( !ignoreCustomSerializers && customSerializersToNotifyAboutLeafObjects.Count > 0 )
      {
        foreach ( var customSerializer in customSerializersToNotifyAboutLeafObjects )
          customSerializer.OnSerializationLeaf( reference, offset );
      }
    }

    /// <summary>
    /// Combined form of OnSerializeRoot and OnSerializeLeaf that picks the listener set with
    /// isRoot_isNotLeaf.
    /// </summary>
    void NotifyCustomSerializersAboutObject( object reference, ExtendedType xtype, int offset, bool isRoot_isNotLeaf ) // triggers notification to serializers interested to type parsing
    {
      if ( ignoreCustomSerializers )
        return;

      var desinationSerializerCollection =
            isRoot_isNotLeaf ? customSerializersToNotifyAboutRootObjects : customSerializersToNotifyAboutLeafObjects;

      if ( desinationSerializerCollection.Count > 0 )
      {
        foreach ( var customSerializer in desinationSerializerCollection )
        {
          if ( isRoot_isNotLeaf )
            customSerializer.OnSerializationRoot( reference, offset );
          else
            customSerializer.OnSerializationLeaf( reference, offset );
        }
      }
    }



    /// <summary>
    /// Rounds value up to the next multiple of alignment; 0 and 1 leave it unchanged. Example: 13
    /// with alignment 8 becomes 16, and 16 stays 16.
    /// </summary>
    static void AlignValueTo( ref int value, int alignment )
    {
      int remainder =
        alignment > 1 ? value % alignment : 0;

      if ( remainder != 0 )
      {
        value += (alignment - remainder);
      }
    }



    #region serialization primitive support

    // Define self-override behavior for some primitive types

    internal int OverrideAndInject( object reference, FieldInfo fieldInfo, int offset )
    {
      // The runtime type picks the override; a null reference throws here.
      var type = reference.GetType();

      return OverrideAndInject( type, fieldInfo, reference, offset );
    }

    /// <summary>
    /// type is the static type used to pick a custom serializer and can differ from the runtime
    /// type when it is object. A custom serializer receives the value, the target offset (-1 for a
    /// new root) and the field being written, and returns the offset it used.
    /// </summary>
    internal int OverrideAndInject( Type type, FieldInfo fieldInfo, object reference, int offset )
    {
      var xtype = GetExtendedType( type );

      if ( !ignoreCustomSerializers && xtype.customSerializer != null )
      {
        var result =
          xtype.customSerializer.CustomInject(reference,
                                              offset,
                                              fieldInfo);
        return result;
      }

      if ( type == typeof( object ) )
      {
        G2Debug.Fail( "unexpected" );
        return -1;
      }

      if ( type == typeof( string ) )
      {
        var text = (string)reference;
        var child_length = text.Length; // nb: C# strings are size-driven and have no '\0' at their end

        // Encoding.ASCII replaces characters outside 0..127 with '?', so Ansi output loses
        // non-ASCII text.
        if ( settings.targetCharset == CharSet.Ansi )
        {
          var array = new byte[child_length + 1];
          Encoding.ASCII.GetBytes( text, 0, child_length, array, 0 );
          array[child_length] = 0; // null-termination, assumed by C-style strings but not implicitly added by ASCII.GetBytes()
          // The array goes through CsInjectAt with the same offset; with -1, as for every string
          // reached through a pointer, it becomes a new root array.
          return
            CsInjectAt( array, null, offset );
        }
        else
        {
          // Each char is copied and later written as 2 bytes in target byte order by
          // PrimitiveToBytes.
          var array = new char[child_length + 1];
          for ( var index = 0 ; index < child_length ; ++index )
            array[index] = text[index];
          array[child_length] = '\0'; // null-termination assumed by C-style strings

          return
            CsInjectAt( array, null, offset );
        }
      }

      G2Debug.Fail( "unexpected" );
      return -1;
    }

    /// <summary>
    /// Inverse of OverrideAndInject: offset points at the wire data, which for strings is the first
    /// element of the array.
    /// </summary>
    internal object ExtractAndUnoverrideFrom( Type type, int offset )
    {
      var xtype = GetExtendedType( type );

      if ( !ignoreCustomSerializers && xtype.customSerializer != null )
      {
        G2Debug.Assert( offset != -1 );

        return xtype.customSerializer.CustomExtractFrom( type, offset );
      }

      if ( type == typeof( object ) )
      {
        G2Debug.Fail( "unexpected" );
        return -1;
      }

      if ( type == typeof( string ) )
      {
        // The charset in the settings, which ReadPacket sets from the packet, decides which array
        // type is read.
        if ( settings.targetCharset == CharSet.Ansi )
        {
          var array = ExtractFrom<byte[]>( offset );
          return Encoding.ASCII.GetString( array, 0, array.Length - 1 ); // exclude '\0'
        }
        else
        {
          var array = ExtractFrom<char[]>( offset );
          return new string( array, 0, array.Length - 1 ); // exclude '\0'
        }
      }

      G2Debug.Fail( "unexpected" );
      return -1;
    }



    /// transform a primitive to a number in a custom endianness
    byte[] PrimitiveToBytes( object reference )
    {
      // Converts one boxed primitive to its wire bytes by matching its exact runtime type; any
      // type not listed reaches the failure branch and returns null.
      var type = reference.GetType();
      byte[] bytes;

      if ( type == typeof( byte ) )
      {
        bytes = new byte[] { (byte)reference };
      }
      else if ( type == typeof( sbyte ) )
      {
        bytes = new byte[] { (byte)(sbyte)reference };
      }
      else if ( type == typeof( bool ) )
      {
        bytes = new byte[] { (bool)reference ? (byte)1 : (byte)0 };
      }
      else if ( type == typeof( char ) )
      {
        // In Ansi only the low byte is kept; for example a char of 0x00E9 stays 0xE9, while 0x0141
        // becomes 0x41.
        if ( settings.targetCharset == CharSet.Unicode )
          bytes = BitConverter.GetBytes( (char)reference );
        else
          bytes = new byte[] { (byte)(char)reference };
      }
      else if ( type == typeof( short ) )
      {
        bytes = BitConverter.GetBytes( (short)reference );
      }
      else if ( type == typeof( ushort ) )
      {
        bytes = BitConverter.GetBytes( (ushort)reference );
      }
      else if ( type == typeof( int ) )
      {
        bytes = BitConverter.GetBytes( (int)reference );
      }
      else if ( type == typeof( uint ) )
      {
        bytes = BitConverter.GetBytes( (uint)reference );
      }
      else if ( type == typeof( long ) )
      {
        bytes = BitConverter.GetBytes( (long)reference );
      }
      else if ( type == typeof( ulong ) )
      {
        bytes = BitConverter.GetBytes( (ulong)reference );
      }
      else if ( type == typeof( float ) )
      {
        bytes = BitConverter.GetBytes( (float)reference );
      }
      else if ( type == typeof( double ) )
      {
        bytes = BitConverter.GetBytes( (double)reference );
      }
      else
      {
        G2Debug.Fail( "unexpected case in binary serializer" );
        return null;
      }

      // BitConverter produces platform order; reversing turns it into target order, and
      // single-byte values are unaffected.
      if ( !settings.SameEndiannessAsCurrentPlatform )
      {
        Array.Reverse( bytes );
      }

      return bytes;
    }

    /// recover a primitive object from the specific endianness number representation
    object PrimitiveFromBytes( Type type, byte[] bytes )
    {
      // Reverses the caller's array in place before decoding, which is why callers pass copies.
      if ( !settings.SameEndiannessAsCurrentPlatform )
      {
        Array.Reverse( bytes );
      }

      if ( type == typeof( byte ) )
      {
        return bytes[0];
      }
      else if ( type == typeof( sbyte ) )
      {
        return (sbyte)bytes[0];
      }
      else if ( type == typeof( bool ) )
      {
        // Any nonzero byte reads as true.
        return bytes[0] != 0;
      }
      else if ( type == typeof( char ) )
      {
        if ( settings.targetCharset == CharSet.Unicode )
          return BitConverter.ToChar( bytes, 0 );
        else
          return (char)bytes[0];
      }
      else if ( type == typeof( short ) )
      {
        return BitConverter.ToInt16( bytes, 0 );
      }
      else if ( type == typeof( ushort ) )
      {
        return BitConverter.ToUInt16( bytes, 0 );
      }
      else if ( type == typeof( int ) )
      {
        return BitConverter.ToInt32( bytes, 0 );
      }
      else if ( type == typeof( uint ) )
      {
        return BitConverter.ToUInt32( bytes, 0 );
      }
      else if ( type == typeof( long ) )
      {
        return BitConverter.ToInt64( bytes, 0 );
      }
      else if ( type == typeof( ulong ) )
      {
        return BitConverter.ToUInt64( bytes, 0 );
      }
      else if ( type == typeof( float ) )
      {
        return BitConverter.ToSingle( bytes, 0 );
      }
      else if ( type == typeof( double ) )
      {
        return BitConverter.ToDouble( bytes, 0 );
      }
      else
      {
        G2Debug.Fail( "unexpected case in binary serializer" );
        return null;
      }
    }
    #endregion


    #region packet generation

    /// <summary>
    /// Builds the final packet from the finished data section. Custom serializers are switched off
    /// meanwhile, so section tables are written raw, with no overrides, duplicate detection or
    /// notifications, and switched back on at the end.
    /// </summary>
    byte[] AssemblePacket()
    {
      DisableCustomSerializers();
      // Taken before any section code replaces buffer; GetBytesArray trims and returns the
      // buffer's own array.
      var dataSection = buffer.GetBytesArray();
      var packet = new List<byte[]>();
      packet.Add( dataSection );
      int numberOfCustomDataSections = 0;

      if ( settings.includeRebasingInfo )
      {
        AddRebaseSection( packet, ref numberOfCustomDataSections );
      }

      if ( settings.includeObjectIdentities )
      {
        AddObjectIdentitiesSection( packet, ref numberOfCustomDataSections );
      }

      AddCustomDataSections( packet, ref numberOfCustomDataSections );

      // Added last but inserted at index 0, because it needs the section count and maxAlignment,
      // and the section writers above can still raise maxAlignment through ReserveLayout.
      AddHeaderAtBeginning( packet, numberOfCustomDataSections, dataSection.Length );

      var rebasedPacket = AssembleTogether( packet );
      EnableCustomSerializers();
      return rebasedPacket;
    }

    /// <summary>
    /// Writes the sorted slot offsets as an int array behind an 8-byte chunk header of guid then
    /// payload length; nothing is added when no slot was recorded.
    /// </summary>
    void AddRebaseSection( List<byte[]> chunks, ref int numberOfCustomDatasections )
    {
      if ( rebaseLocations.Count == 0 )
        return;

      // A fresh buffer makes the int array start at offset 0, so its length lands at 0..3 and the
      // offsets from 4.
      buffer = new AccumulationBuffer( 0 );

      var rebase_offsets = rebaseLocations.ToArray();
      Array.Sort( rebase_offsets ); // sort to improve memory access behavior

      Inject( rebase_offsets );

      var section_data = buffer.GetBytesArray();
      buffer = new AccumulationBuffer( 8 );

      Inject( rebaseSectionGuid );
      Inject( section_data.Length );

      chunks.Add( buffer.GetBytesArray() );

      chunks.Add( section_data );
      ++numberOfCustomDatasections;
    }

    /// <summary>
    /// Writes a table of distinct type names, then (offset, table index) pairs. Example: entries
    /// 64→Foo, 128→Bar, 200→Foo give names [Foo, Bar] and pairs (64,0), (128,1), (200,0).
    /// ReadObjectIdentitiesSection reads the same fields in the same order.
    /// </summary>
    void AddObjectIdentitiesSection( List<byte[]> chunks, ref int numberOfCustomDatasections )
    {
      if ( offsetToTypeMap.Count == 0 )
        return;

      buffer = new AccumulationBuffer( 0 );


      var typeNameTable = new List<Type>();
      var typeNameToTableIndexTable = new Dictionary<Type, int>();

      // A type's table index is the position where it first appears in this enumeration.
      foreach ( var type in offsetToTypeMap.Values )
      {
        var index = typeNameTable.IndexOf(type);
        if (index != -1)
        {
          continue;
        }

        typeNameToTableIndexTable.Add(type, typeNameTable.Count);
        typeNameTable.Add(type);
      }


      var typeNameStringTable = new List<string>();
      foreach ( var type in typeNameTable )
      {
        typeNameStringTable.Add( GetNameForType( type ) );
      }

      // Count first, so the reader knows how many strings follow.
      Inject( typeNameStringTable.Count );

      foreach ( var typeNameString in typeNameStringTable )
      {
        Inject( typeNameString );
      }

      Inject( offsetToTypeMap.Count ); // associations

      foreach ( var identityEntry in offsetToTypeMap )
      {
        Inject( identityEntry.Key );
        Inject( typeNameToTableIndexTable[identityEntry.Value] );
      }


      var section_data = buffer.GetBytesArray();
      buffer = new AccumulationBuffer( 8 );

      Inject( identitiesSectionGuid );
      Inject( section_data.Length );

      chunks.Add( buffer.GetBytesArray() ); // chunk info goes first

      chunks.Add( section_data );
      ++numberOfCustomDatasections;
    }

    /// <summary>
    /// Gives each custom serializer registered for a section a fresh buffer and calls it; whatever
    /// it injects lands there. An empty result adds no chunk and does not count toward the header's
    /// section count.
    /// </summary>
    void AddCustomDataSections( List<byte[]> chunks, ref int numberOfCustomDataSections )
    {
      // generated custom chunks
      foreach ( var section in customSerializersWithCustomSections )
      {
        var customSectionGuid = section.Key;

        buffer = new AccumulationBuffer( 0 );
        section.Value.OnWriteCustomSection();

        if ( buffer.ReservedSize != 0 )
        {
          var serializedData =
                buffer.GetBytesArray();

          buffer = new AccumulationBuffer( 8 );
          Inject( customSectionGuid ); // chunk guid
          // Written as uint; the reader takes the same 4 bytes as an int.
          Inject( (uint)serializedData.Length ); // chunk size

          chunks.Add( buffer.GetBytesArray() ); // chunk info goes first
          chunks.Add( serializedData );
          ++numberOfCustomDataSections;
        }
      }
    }

    /// <summary>
    /// Builds the 16-byte header in a fresh buffer and inserts it before every other chunk.
    /// </summary>
    void AddHeaderAtBeginning( List<byte[]> chunks, int numberOfCustomSections, int dataSectionLength )
    {
      buffer = new AccumulationBuffer( 0 );

      // The header keeps the alignment in a single byte.
      if ( maxAlignment > 255 )
      {
        throw new SerializationException( "too big alignment" );
      }


      BinaryDataHeader.Flags flags = BinaryDataHeader.Flags.None;

      if ( settings.targetEndianness == Endianness.Big )
      {
        flags |= BinaryDataHeader.Flags.BigEndian;
      }

      if ( settings.targetCharset == CharSet.Unicode )
      {
        flags |= BinaryDataHeader.Flags.Unicode;
      }

      if ( !settings.includeRebasingInfo && rebaseLocations.Count != 0 )
      {
        flags |= BinaryDataHeader.Flags.NoRebaseInfo;
      }

      if ( settings.ignoreAlignment )
      {
        flags |= BinaryDataHeader.Flags.NoAlignment;
      }


      // The section count is also cast to one byte; DataLength splits the data-section length into
      // four bytes, most significant first.
      var header = new BinaryDataHeader
      {
        v0 = (byte)'B', v1 = (byte)'I', v2 = (byte)'N', v3 = (byte)'1',
        alignment = (byte)maxAlignment,
        flags = (byte)flags,
        numberOfCustomDataSections = (byte)numberOfCustomSections,

        DataLength = dataSectionLength
      };
      // Written with Inject, so its layout follows the ordinary class rules: eight single bytes,
      // four length bytes, then the 4-byte unused int, 16 bytes in all.
      Inject( header );

      chunks.Insert( 0, buffer.GetBytesArray() );
    }

    /// <summary>
    /// Concatenates the chunks in list order: header, data section, then each section header
    /// followed by its payload.
    /// </summary>
    byte[] AssembleTogether( List<byte[]> chunks )
    {
      // assemble all chunks
      int totalLength = chunks.Sum(chunk => chunk.Length);
      var packet = new byte[totalLength];
      int offset = 0;

      foreach ( var chunk in chunks )
      {
        Array.Copy( chunk, 0, packet, offset, chunk.Length );
        offset += chunk.Length;
      }

      G2Debug.Assert( offset == packet.Length );

      return packet;
    }
    #endregion
    #region packet parsing

    /// <summary>
    /// Splits a packet into header, data section and extra chunks, applying the header flags to the
    /// settings and loading the identity and custom sections. On return buffer holds the data
    /// section and custom serializers are active again.
    /// </summary>
    void ReadPacket( byte[] packet )
    {
      // The header and chunk headers must be read with raw, non-overridden types.
      DisableCustomSerializers();

      int headerLength = 16; // invariant header...
      int parseOffset = 0;

      // parse prefix-header
      byte[] headerBuffer = new byte[headerLength];
      Array.Copy( packet, parseOffset, headerBuffer, 0, headerLength );
      parseOffset += headerLength;

      // The implicit conversion wraps the array as a fully reserved buffer without copying it.
      buffer = headerBuffer;


      // Read before the flags are applied; this works because every header field used is a single
      // byte, unaffected by endianness.
      var header = ExtractFrom<BinaryDataHeader>( 0 );


      // change settings according to packet
      {
        var charset = header.FlagIsSet( BinaryDataHeader.Flags.Unicode )
                      ? CharSet.Unicode
                      : CharSet.Ansi;
        // Caches are cleared only when the charset actually changes, since char and string layouts
        // depend on it.
        if ( settings.targetCharset != charset )
        {
          ClearCaches();

          settings.targetCharset = charset;
        }

        // Endianness needs no cache reset; it only changes byte order while reading.
        settings.targetEndianness = header.FlagIsSet( BinaryDataHeader.Flags.BigEndian )
                                    ? Endianness.Big
                                    : Endianness.Little;

        var ignoreAlignment = header.FlagIsSet( BinaryDataHeader.Flags.NoAlignment );
        if ( settings.ignoreAlignment != ignoreAlignment ) // clear cache only if alignment settings is changed
        {
          ClearCaches();

          settings.ignoreAlignment = ignoreAlignment;
        }
      }

      /// extract overall packet into chunks using info from the header
      var dataSectionBuffer = new byte[header.DataLength];
      // Array.Copy throws if the packet is shorter than the header claims.
      Array.Copy( packet, parseOffset, dataSectionBuffer, 0, header.DataLength );
      parseOffset += header.DataLength;

      // extract extra chunks, format: (uint:type) (uint:length) (chunk) 

      for ( int i = 0 ; i < header.numberOfCustomDataSections ; ++i )
      {
        // extract chunk prefix-header: [0]guid, [1]length
        byte[] chunkHeaderBuffer = new byte[2 * 4];
        Array.Copy( packet, parseOffset, chunkHeaderBuffer, 0, chunkHeaderBuffer.Length );
        parseOffset += chunkHeaderBuffer.Length;

        buffer = chunkHeaderBuffer;

        // Chunk headers are read after the endianness flag is applied, matching how they were
        // written.
        int chunkGuid =
          FastReadInt( 0 );

        int chunkLength =
          FastReadInt( 4 );


        // extract chunk payload
        var chunkBuffer = new byte[chunkLength];
        Array.Copy( packet, parseOffset, chunkBuffer, 0, chunkLength );
        parseOffset += chunkLength;

        // The payload becomes the current buffer, so section readers parse it from offset 0.
        buffer = chunkBuffer;

        if ( chunkGuid == identitiesSectionGuid )
        {
          ReadObjectIdentitiesSection( chunkBuffer.Length );
        }
        else
        {
          ICustomSerializer customSerializerFromChunkGuid;
          // Chunks whose guid has no registered reader, including the rebase section unless a
          // serializer claims its guid, are stepped over without being parsed.
          if ( customSerializersWithCustomSections.TryGetValue( chunkGuid, out customSerializerFromChunkGuid ) )
          {
            customSerializerFromChunkGuid.OnReadCustomSection( chunkLength );
          }
        }
      }

      EnableCustomSerializers();

      buffer = dataSectionBuffer; // set buffer with data section as current buffer
    }

    /// <summary>
    /// Reads the layout written by AddObjectIdentitiesSection from the current buffer, resolving
    /// each name to a Type and refilling offsetToTypeMap for ExtractPointerFrom.
    /// </summary>
    void ReadObjectIdentitiesSection( int length )
    {
      int offsetPtr = 0;

      // Strings are read with custom serializers disabled; IsOverridable treats string as
      // overridable in either mode, so they still come back as strings.
      var typeNameTableCount = ExtractSequential<int>(ref offsetPtr);
      var typeNameTable = new string[typeNameTableCount];

      for ( var i = 0 ; i < typeNameTableCount ; ++i )
      {
        typeNameTable[i] = ExtractSequential<string>( ref offsetPtr );
      }

      var identityEntriesCount = ExtractSequential<int>(ref offsetPtr);
      for ( var i = 0 ; i < identityEntriesCount ; ++i )
      {
        var offset = ExtractSequential<int>(ref offsetPtr);
        var typeNameTableIndex = ExtractSequential<int>(ref offsetPtr);

        // An index past the name table throws IndexOutOfRangeException, and a repeated offset
        // makes Add throw.
        offsetToTypeMap.Add( offset, GetTypeFromName( typeNameTable[typeNameTableIndex] ) );
      }
    }
    #endregion
    #region layout utils

    /// <summary>
    /// Returns where data should start when the next free byte is currentPtr. Without a header this
    /// is currentPtr rounded up to alignment; with a header, the data start is aligned to the
    /// larger of header size and alignment, with at least bytesForHeader bytes before it. Example
    /// for double[] at 5: rounding to 8 gives 8, padding 3 is under 4, so 9 rounds up to 16 and the
    /// length sits at 12..15.
    /// </summary>
    int ComputeLayoutPtr( int currentPtr, int alignment, int bytesForHeader )
    {
      if ( settings.ignoreAlignment )
      {
        return currentPtr + bytesForHeader;
      }

      if ( bytesForHeader == 0 ) // no array or similar header involved
      {
        AlignValueTo( ref currentPtr, alignment );
        return currentPtr;
      }
      else // allocate array preceded by header
      {
        var currentPtrOrigin = currentPtr;

        AlignValueTo( ref currentPtr, Math.Max( bytesForHeader, alignment ) );

        var padding = currentPtr - currentPtrOrigin;

        // The padding gap must hold the header; if it is too small, step past the header size and
        // realign.
        if ( padding < bytesForHeader )
        {
          currentPtr += bytesForHeader - padding;

          AlignValueTo( ref currentPtr, Math.Max( bytesForHeader, alignment ) );
        }

        return currentPtr;
      }
    }

    /// <summary>
    /// Reserves padding, header space and bytesToReserve at the end of the buffer and returns the
    /// data start; padding and header bytes stay zero until written. It also raises maxAlignment,
    /// which ends up in the packet header.
    /// </summary>
    int ReserveLayout( int bytesToReserve, int alignment, int bytesForHeader )
    {
      maxAlignment = Math.Max( maxAlignment, alignment );

      var ptr = ComputeLayoutPtr( buffer.ReservedSize, alignment, bytesForHeader );

      buffer.ReserveBytes( (ptr - buffer.ReservedSize) + bytesToReserve );

      return ptr;
    }



    /// <summary>
    /// Four bytes in target byte order, written into space already reserved.
    /// </summary>
    void FastWriteInt( int value, int offset )
    {
      var bytes = BitConverter.GetBytes( value );

      if ( !settings.SameEndiannessAsCurrentPlatform )
      {
        Array.Reverse( bytes );
      }

      buffer.WriteBytes( bytes, offset );
    }

    int FastReadInt( int offset )
    {
      var bytes =
        buffer.GetBytesArrayCopy( offset, sizeof( int ) );

      if ( !settings.SameEndiannessAsCurrentPlatform )
      {
        Array.Reverse( bytes );
      }

      return
        BitConverter.ToInt32( bytes, 0 );
    }

    /// <summary>
    /// Eight-byte variant used for pointer slots.
    /// </summary>
    void FastWriteInt( long value, int offset )
    {
      var bytes = BitConverter.GetBytes( value );

      if ( !settings.SameEndiannessAsCurrentPlatform )
      {
        Array.Reverse( bytes );
      }

      buffer.WriteBytes( bytes, offset );
    }

    /// <summary>
    /// The 64-bit value is narrowed to int; -1 stays -1, and real offsets fit because the buffer is
    /// indexed by int.
    /// </summary>
    int FastReadInt64( int offset )
    {
      const int pointerSize = 8;

      var bytes =
        buffer.GetBytesArrayCopy( offset, pointerSize );

      if ( !settings.SameEndiannessAsCurrentPlatform )
      {
        Array.Reverse( bytes );
      }

      return
        (int)BitConverter.ToInt64( bytes, 0 );
    }

    /// <summary>
    /// Each slot is expected once; the debug assert reports a repeat.
    /// </summary>
    void RecordOffsetForRebasing( int offset )
    {
      if ( !settings.includeRebasingInfo )
        return;

      G2Debug.Assert( !rebaseLocations.Contains( offset ) );

      rebaseLocations.Add( offset );
    }
    #endregion

    #region extensions support
    /// <summary>
    /// Only the key given is checked, while lookups use the generic type definition, so generic
    /// types are matched by registering their definition.
    /// </summary>
    internal void RegisterForTypeOverriding( Type type, ICustomSerializer customSerializer )
    {
      if ( customSerializerToOverride.ContainsKey( type ) )
      {
        throw new ArgumentException( $"{type} has already a registered custom serializer" );
      }

      // Arrays take their layout from their element types, so overriding is refused for array
      // types.
      if ( type.IsArray )
        throw new ArgumentException( $"can't register custom serializer for array type {type}, use custom serializer for element type {type.GetElementType()}" );

      customSerializerToOverride.Add( type, customSerializer );
    }

    /// <summary>
    /// Marks the type as having no fixed size, so SizeOf returns -1 for it and fields of that type
    /// become pointers.
    /// </summary>
    internal void RegisterForMutableTypeOverriding( Type type, ICustomSerializer customSerializer )
    {
      mutableTypes.Add( type );

      RegisterForTypeOverriding( type, customSerializer );
    }

    internal void RegisterForNotificationsAboutRootObjects( ICustomSerializer customSerializer )
    {
      customSerializersToNotifyAboutRootObjects.Add( customSerializer );
    }

    internal void RegisterForNotificationsAboutLeafObjects( ICustomSerializer customSerializer )
    {
      customSerializersToNotifyAboutLeafObjects.Add( customSerializer );
    }


    /// <summary>
    /// Dictionary.Add throws if the guid is already taken.
    /// </summary>
    internal void RegisterForCustomData( int guid, ICustomSerializer customSerializer )
    {
      customSerializersWithCustomSections.Add( guid, customSerializer );
    }

    /// <summary>
    /// Entry point for custom serializers to write a value by its runtime type; offset -1 places it
    /// as a new root.
    /// </summary>
    internal int CsInjectAt( object reference, FieldInfo fieldInfo, int offset )
    {
      var type = reference.GetType();

      var xtype = GetExtendedType( type );

      return InjectAt( reference, fieldInfo, xtype, offset );
    }

    /// <summary>
    /// Returns -1 for types with no fixed size.
    /// </summary>
    internal int CsSizeOf( Type type )
    {
      return GetExtendedType( type ).size;
    }

    /// <summary>
    /// Reports the type actually laid out in the packet: the wire type for overridden types and
    /// strings, otherwise the type itself.
    /// </summary>
    internal Type CsOverrideType( Type type )
    {
      var xtype = GetExtendedType( type );

      return xtype.isOverridable ? xtype.wireType : xtype.type;
    }

    internal object CsExtractFrom( Type type, int offset )
    {
      return ExtractFrom( type, offset );
    }

    internal object CsExtractSequential( Type type, ref int ptr )
    {
      return ExtractSequential( type, ref ptr );
    }
    #endregion



    #region type info generation
    /// <summary>
    /// Stores a field as an 8-byte offset to a separately written object instead of inline.
    /// GetFields tests it before computing the field type's size, so it also lets a class hold a
    /// field of its own type without endless recursion in SizeOf.
    /// </summary>
    public class PointerAttribute : Attribute
    {
    }

    /// <summary>
    /// The slot of a field marked with this is listed in the rebase section, like pointer slots.
    /// </summary>
    public class NeedRebaseAttribute : Attribute
    {
    }

    /// <summary>
    /// Leaves a field out of layout, writing and reading.
    /// </summary>
    public class IgnoreFieldAttribute : Attribute
    {
    }

    /// <summary>
    /// Replaces the computed alignment of a class or struct and is inherited by derived types,
    /// since it is looked up with inherit true; overridden types ignore it and take the wire type's
    /// alignment.
    /// </summary>
    [AttributeUsage( AttributeTargets.Class | AttributeTargets.Struct )]
    public class OverrideAlignmentAttribute : Attribute
    {
      int alignment;

      public int Alignment { get { return alignment; } set { alignment = value; } }

      public OverrideAlignmentAttribute( int alignment )
      {
        Alignment = alignment;
      }
    }


    /// <summary>
    /// Wraps a reference to be written as an 8-byte offset, with the referenced object laid out as
    /// pointeeType.
    /// </summary>
    [DebuggerDisplay( "{pointerType} pointer to {reference} of type {pointeeType}" )]
    struct Pointer
    {
      public readonly object reference;
      public readonly Type pointeeType;
      public readonly Type pointerType;

      /// <summary>
      /// Single-type form: pointer and pointee types are the same.
      /// </summary>
      public Pointer( object reference, Type type )
      {
        this.reference = reference;
        this.pointerType = type;
        this.pointeeType = type;
      }
      public Pointer( object reference, Type pointerType, Type pointeeType )
      {
        this.reference = reference;
        this.pointerType = pointerType;
        this.pointeeType = pointeeType;
      }
    }



    #region basic field/value info (one per class field, one per array)

    /// <summary>
    /// Layout entry for one field: its offset inside the owning composite, whether it is stored as
    /// a pointer, and accessors for reading and writing it.
    /// </summary>
    [DebuggerDisplay( "field: {type} isPointer:{isPointer}" )]
    struct CompositeFieldInfo
    {
      public readonly FieldInfo info;

      public readonly Type type;
      public readonly bool isPointer;
      public readonly bool needRebasing;
      /// <summary>
      /// Relative to the start of the owning object, already padded for the field's alignment.
      /// </summary>
      public readonly int offset;

      /// <summary>
      /// Pointer for pointer fields, so InjectAt routes their values to InjectPointer.
      /// </summary>
      public readonly Type effectiveType;

      FieldGetter getter;
      FieldSetter setter;

      public CompositeFieldInfo( FieldInfo info, bool isPointer, int offset )
      {
        this.info = info;
        this.isPointer = isPointer;
        needRebasing =
          info.GetCustomAttributes( typeof( NeedRebaseAttribute ), false ).Length != 0;

        type = info.FieldType;

        effectiveType =
          isPointer ? typeof( Pointer ) : type;

        this.offset = offset;

        getter = new FieldGetter( info );
        setter = new FieldSetter( info );
      }

      /// given an object reference containing a field, get the object value to serialize
      public object GetEffectiveValue( object reference )
      {
        // Non-pointer fields must hold a non-null value of exactly the declared type, because
        // their bytes are laid out inline at that type's size; a derived instance or null throws
        // SerializationException.
        var value = getter.GetValue(reference);

        // sanity checks
        if ( !isPointer && effectiveType != typeof( object ) )
          if ( value == null || value.GetType() != type )
            throw new SerializationException( $"non-pointer field in {reference}. info: {info}" );


        // Pointer fields are wrapped with the value's runtime type, or the declared type when the
        // value is null.
        return isPointer ? new Pointer( value, value != null ? value.GetType() : type ) : value;
      }


      public void SetValue( object reference, object field )
      {
        setter.SetValue( reference, field );
      }
    }

    /// <summary>
    /// Element counterpart of CompositeFieldInfo, shared by every element of an array type; unlike
    /// fields, elements get no exact-type check before writing.
    /// </summary>
    [DebuggerDisplay( "field: {type} isPointer:{isPointer}" )]
    class ArrayElementInfo
    {
      public readonly Type originalType;
      public readonly bool isPointer;

      public readonly Type effectiveType;

      public ArrayElementInfo( Type type, bool isPointer )
      {
        this.originalType = type;
        this.isPointer = isPointer;

        effectiveType = isPointer ? typeof( Pointer ) : type;
      }

      /// given an array reference and an index get the value to serialize
      public object GetEffectiveValue( System.Array array, int index )
      {
        var value = array.GetValue(index);

        return isPointer ? new Pointer( value, value != null ? value.GetType() : originalType ) : value;
      }
    }



    #endregion


    /// <summary>
    /// Fixed 16-byte packet header, written and read through the ordinary class layout rules while
    /// custom serializers are disabled.
    /// </summary>
    [Serializable]
    class BinaryDataHeader
    {
      [Flags]
      public enum Flags
      {
        None = 0,
        BigEndian = 0x01,
        Unicode = 0x02,
        NoRebaseInfo = 0x04,
        NoAlignment = 0x08,
      }

      public byte v0;
      public byte v1;
      public byte v2;
      public byte v3;
      public byte flags;
      public byte alignment;
      /// <summary>
      /// Number of chunks after the data section, held in one byte.
      /// </summary>
      public byte numberOfCustomDataSections;
      public byte unused_byte;
      /// <summary>
      /// Data-section length stored most significant byte first, independent of target endianness,
      /// so ExtractDataSectionLength can read it from raw bytes.
      /// </summary>
      public byte dataLength0;
      public byte dataLength1;
      public byte dataLength2;
      public byte dataLength3;
      public int unused_dword;

      public int DataLength
      {
        // Example: 0x00012345 is held as 00 01 23 45.
        get { return (dataLength0 << 24) + (dataLength1 << 16) + (dataLength2 << 8) + dataLength3; }
        set
        {
          dataLength0 = (byte)((value & 0xFF000000L) >> 24);
          dataLength1 = (byte)((value & 0x00FF0000) >> 16);
          dataLength2 = (byte)((value & 0x0000FF00) >> 8);
          dataLength3 = (byte)(value & 0x000000FF);
        }
      }

      public string Signature => new StringBuilder().Append((char)v0).Append((char)v1).Append((char)v2).Append((char)v3).ToString();

      public bool FlagIsSet( Flags flag )
      {
        return (flags & (byte)flag) != 0;
      }



      // quick utilities

      public static int ExtractDataSectionLength( byte[] buffer )
      {
        G2Debug.Assert( buffer.Length >= 16 );

        // Bytes 8..11 are the four dataLength fields, which follow the four signature bytes and
        // four other single-byte fields.
        return (buffer[8] << 24) + (buffer[9] << 16) + (buffer[10] << 8) + buffer[11];
      }
    }


    /// <summary>
    /// Growable byte buffer that separates the reserved size, the logical length handed out by
    /// ReserveBytes, from committed storage, the array actually allocated. Space is reserved first
    /// and filled later, possibly out of order, and the array grows only when a write needs it.
    /// </summary>
    [DebuggerDisplay( "reserved: {reservedSize} committed: {buffer.Length}" )]
    internal sealed class AccumulationBuffer
    {
      int reservedSize;

      public AccumulationBuffer() : this( 0 )
      {
      }

      byte[] buffer = new byte[0];

      public AccumulationBuffer( int preallocatedSize )
      {
        buffer = new byte[preallocatedSize];
        reservedSize = 0;
      }

      /// <summary>
      /// Wraps an existing array as fully reserved, without copying it.
      /// </summary>
      public AccumulationBuffer( byte[] buffer )
      {
        this.buffer = buffer;
        reservedSize = buffer.Length;
      }

      public int AddBytes( byte[] bytes )
      {
        var offset = ReserveBytes( bytes.Length );

        WriteBytes( bytes, offset );

        return offset;
      }

      /// <summary>
      /// Only moves the reserved end; nothing is allocated or written.
      /// </summary>
      public int ReserveBytes( int count )
      {
        G2Debug.Assert( count >= 0 );

        var offset = reservedSize;
        reservedSize += count;

        G2Debug.Assert( reservedSize <= int.MaxValue );

        return offset;
      }

      public void WriteBytes( byte[] bytes, int offset )
      {
        G2Debug.Assert( offset + bytes.Length <= reservedSize, "Writing to non reserved layout!" );

        // Grows to twice the reserved size, which always covers the write because writes stay
        // inside reserved space. Example: reserved 24, committed 16, writing 4 bytes at 20 resizes
        // to 48.
        if ( offset + bytes.Length > buffer.Length ) // grow committed storage
        {
          var newSize = reservedSize * 2;

          G2Debug.Assert( newSize <= int.MaxValue );

          Array.Resize( ref buffer, newSize );
        }

        bytes.CopyTo( buffer, offset );
      }

      /// <summary>
      /// Trims or extends the array to exactly the reserved size and returns the buffer's own
      /// array, not a copy; reserved bytes never written come back as zero.
      /// </summary>
      public byte[] GetBytesArray()
      {
        if ( buffer.Length != reservedSize )
        {
          Array.Resize( ref buffer, reservedSize );
        }

        return buffer;
      }

      public byte[] GetBytesArrayCopy()
      {
        if ( buffer.Length < reservedSize )
        {
          Array.Resize( ref buffer, reservedSize );
        }

        return GetBytesArrayCopy( 0, reservedSize );
      }

      /// <summary>
      /// Throws if the range passes the reserved end, or passes the committed array when reserved
      /// bytes were never written.
      /// </summary>
      public byte[] GetBytesArrayCopy( int offset, int length )
      {
        var copy = new byte[length];

        if ( offset + length > reservedSize )
        {
          throw new SerializationException( "reading unreserved bytes" );
        }

        if ( offset + length > buffer.Length )
        {
          throw new SerializationException( "reading uncommitted bytes" );
        }

        Array.Copy( buffer, offset, copy, 0, length );

        return copy;
      }

      public int ReservedSize { get { return reservedSize; } }

      /// <summary>
      /// Lets ReadPacket make a packet slice the current buffer.
      /// </summary>
      public static implicit operator AccumulationBuffer( byte[] rhs )
      {
        return new AccumulationBuffer( rhs );
      }
    }




    #endregion


    #region serializer internals

    /// <summary>
    /// Clears everything tied to one packet; type caches, registrations and settings are kept.
    /// </summary>
    void SoftReset()
    {
      EnableCustomSerializers(); // defaults: leave custom serializers enabled

      buffer = new AccumulationBuffer( settings.averageOutputSize );

      rebaseLocations.Clear();
      offsetToTypeMap.Clear();

      objectToOffsetMap.Clear();
      offsetToObjectMap.Clear();

      maxAlignment = 0;
    }



    /// Disables custom serializers allowing to process extractions/injections "flat".
    internal void DisableCustomSerializers()
    {
      // Switching the active cache keeps raw and overridden type analyses apart, since
      // IsOverridable and OverrideType answer differently in the two modes.
      ignoreCustomSerializers = true;

      extendedTypesCache = nonOverriddenTypesCache;
    }

    internal void EnableCustomSerializers()
    {
      ignoreCustomSerializers = false;

      extendedTypesCache = overriddenTypesCache;
    }
    #endregion

    #region type info cache
    string GetNameForType( Type type )
    {
      // Produces names without assemblies: FullName for plain types, and for generic types the
      // definition name with each argument in its own brackets. Example: Dictionary<int, string>
      // gives System.Collections.Generic.Dictionary`2[[System.Int32],[System.String]].
      return typeNameCache.GetValue(type,
                                    () =>
                                    {
                                      if ( type.IsGenericType )
                                      {
                                        var nameBuilder = new StringBuilder(type.GetGenericTypeDefinition().FullName);
                                        nameBuilder.Append( "[[" );

                                        var first = true;
                                        foreach ( var argumentType in type.GetGenericArguments() )
                                        {
                                          if ( first )
                                          {
                                            first = false;
                                          }
                                          else
                                          {
                                            nameBuilder.Append( "]" + "," + "[" );
                                          }

                                          nameBuilder.Append( GetNameForType( argumentType ) );
                                        }

                                        nameBuilder.Append( "]]" );

                                        return nameBuilder.ToString();
                                      }
                                      else
                                      {
                                        return type.FullName;
                                      }
                                    } );
    }

    Type GetTypeFromName( string typename )
    {
      // Type.GetType given a name without assembly qualification searches only the calling
      // assembly and the core library, so types from other assemblies come back null and fail the
      // assert.
      return typeFromStringCache.GetValue( typename, () =>
                                                     {
                                                       var type = Type.GetType(typename);

                                                       G2Debug.Assert( type != null );

                                                       return type;
                                                     } );
    }
    #endregion


    #region introspection utilities
    /// <summary>
    /// Lays out the fields in the order GetSerializableMembers returns them, which leaves out
    /// NonSerialized fields; IgnoreField fields are skipped too. Example with alignment: byte a,
    /// int b, double c land at 0, 4 and 8.
    /// </summary>
    CompositeFieldInfo[] GetFields( Type type )
    {
      var members = FormatterServices.GetSerializableMembers(type);

      var fieldInfos = new List<CompositeFieldInfo>();
      var offset = 0;

      for ( var i = 0 ; i < members.Length ; ++i )
      {
        if ( members[i].MemberType == MemberTypes.Field   // serialize only fields (avoid properties)
          && members[i].GetCustomAttributes( typeof( IgnoreFieldAttribute ), false ).Length == 0 )
        {
          var fieldInfo = (FieldInfo)members[i];

          var fieldType = fieldInfo.FieldType;

          // A field becomes a pointer when marked with PointerAttribute, when it is object without
          // a custom override, or when its type has no fixed size (arrays, strings, mutable
          // types); other class-typed fields are embedded inline.
          var pointeeOrUncleared = fieldInfo.GetCustomAttributes(typeof(PointerAttribute), false).Length != 0 ||
                                   (fieldType == typeof(object) && !IsOverridable(typeof(object))) ||
                                   SizeOf(fieldType) == -1;


          var typeToUse = pointeeOrUncleared ? typeof( Pointer ) : fieldType;

          if ( !settings.ignoreAlignment )
          {
            var alignment = AlignmentOf(typeToUse);
            AlignValueTo( ref offset, alignment );
          }

          fieldInfos.Add( new CompositeFieldInfo(fieldInfo, pointeeOrUncleared, offset) );

          offset += SizeOf( typeToUse );
        }
      }

      return fieldInfos.ToArray();
    }

    /// <summary>
    /// Same pointer rule as GetFields, without the attribute test.
    /// </summary>
    ArrayElementInfo GetElementInfo( Type type )
    {
      var elementType = type.GetElementType();

      var pointeeOrUncleared = (elementType == typeof(object) && !IsOverridable(typeof(object))) ||
                               SizeOf(elementType) == -1;

      return new ArrayElementInfo( elementType, pointeeOrUncleared );
    }

    /// <summary>
    /// Maps a type to the type laid out in its place: a custom serializer's wire type, Pointer for
    /// object, or a byte or char array for string, depending on the charset.
    /// </summary>
    Type OverrideType( Type type )
    {
      var genericDefinition =
        type.IsGenericType ? type.GetGenericTypeDefinition() : type;

      ICustomSerializer customSerializer;
      if ( !ignoreCustomSerializers && customSerializerToOverride.TryGetValue( genericDefinition, out customSerializer ) )
      {
        return customSerializer.CustomOverrideType( type );
      }

      if ( type == typeof( object ) ) // pointers to .NET objects
      {
        return typeof( Pointer );
      }

      if ( type == typeof( string ) )
      {
        if ( settings.targetCharset == CharSet.Ansi )
          return typeof( byte[] );
        else
          return typeof( char[] );
      }

      return type;
    }

    bool IsOverridable( Type type )
    {
      var genericDefinition =
        type.IsGenericType ? type.GetGenericTypeDefinition() : type;


      // Operator precedence makes string overridable even while custom serializers are disabled,
      // which lets section tables contain strings.
      return !ignoreCustomSerializers && customSerializerToOverride.ContainsKey( genericDefinition ) || type == typeof( string );
    }

    bool IsMutable( Type type )
    {
      return mutableTypes.Contains( type );
    }

    /// <summary>
    /// Byte size of the fixed layout, or -1 when there is none: mutable types, arrays, object, and
    /// overridden types whose wire type has none, such as strings.
    /// </summary>
    int SizeOf( Type type )
    {
      if ( IsMutable( type ) || type.IsArray )
      {
        return -1;
      }
      else if ( IsOverridable( type ) )
      {
        return SizeOf( OverrideType( type ) );
      }
      else if ( type == typeof( object ) )
      {
        return -1;
      }
      else if ( type == typeof( Pointer ) ) // placeholder for instance references
      {
        return 8; // pointers are always 8 bytes
      }
      else if ( type.IsPrimitive )
      {
        // cases where class size != type size
        if ( type == typeof( char ) )
        {
          return settings.targetCharset == CharSet.Unicode ? 2 : 1;
        }

        if ( type == typeof( bool ) )
            return 1;

        // Marshal.SizeOf gives the unmanaged size of the remaining primitives, e.g. 4 for int and
        // 8 for double.
        return Marshal.SizeOf( type );
      }
      else if ( type.IsClass || type.IsValueType )
      {
        // Sums the fields with their padding, then pads the total to the type's alignment so
        // arrays of it stay aligned. Example: a double then a byte gives 9 bytes, padded to 16.
        var size = 0;
        foreach ( var info in GetFields( type ) )
        {
          var typeToUse = info.isPointer ? typeof( Pointer ) : info.type;

          if ( !settings.ignoreAlignment )
          {
            var infoAlignment = AlignmentOf(typeToUse);
            AlignValueTo( ref size, infoAlignment );
          }

          size += SizeOf( typeToUse );
        }

        if ( !settings.ignoreAlignment )
        {
          var alignment = AlignmentOf(type);
          AlignValueTo( ref size, alignment ); // embedded objects must have trailing padding for the alignment
        }

        return size;
      }

      G2Debug.Fail( "unexpected" );
      return -1;
    }

    /// <summary>
    /// Alignment in bytes; 0 when alignment is ignored or for a composite without fields, which
    /// AlignValueTo treats as no alignment.
    /// </summary>
    int AlignmentOf( Type type )
    {
      if ( settings.ignoreAlignment )
        return 0;

      var alignment = 0;

      if ( IsOverridable( type ) )
      {
        alignment = AlignmentOf( OverrideType( type ) );
      }
      else if ( type.GetCustomAttributes( typeof( OverrideAlignmentAttribute ), inherit: true ).Length != 0 ) // overriden alignment
      {
        alignment = ((OverrideAlignmentAttribute)type.GetCustomAttributes( typeof( OverrideAlignmentAttribute ), inherit: true )[0])
          .Alignment;
      }
      else if ( type.IsPrimitive || type == typeof( Pointer ) ) // natural alignment
      {
        alignment = SizeOf( type );
      }
      else if ( type.IsArray )
      {
        return AlignmentOf( typeof( Pointer ) ); // arrays alignment = always pointer alignment
      }
      else if ( type.IsClass || type.IsValueType )
      {
        alignment = 0;
        // A composite aligns to its strictest field, as in C.
        foreach ( var info in GetFields( type ) )
        {
          var typeToUse = info.isPointer ? typeof( Pointer ) : info.type;
          var infoAlignment = AlignmentOf( typeToUse );

          alignment = Math.Max( alignment, infoAlignment );
        }
      }
      else
      {
        G2Debug.Fail( "unexpected case in binary serializer" );
      }

      return alignment;
    }


    /// <summary>
    /// Cached analysis of one type; the serialization and extraction paths branch on these flags.
    /// </summary>
    class ExtendedType
    {
      public Type type;

      public int size;
      public int alignment;

      public bool isOverridable;
      public Type wireType;
      public ExtendedType wireExtendedType;
      /// <summary>
      /// Falls back to the type itself when it is not overridden, so layout code can always use the
      /// wire view.
      /// </summary>
      public ExtendedType WireExtendedType => wireExtendedType ?? this;

      public bool isPrimitive;
      public bool isPointerType;
      public bool isMutable;


      public bool isArray;
      public bool isByteArray;
      public ArrayElementInfo elemInfo;
      public int elemSize;
      public int arrayAlignment;

      public bool isClassOrStructOrEnum;
      public CompositeFieldInfo[] fields;

      public Type genericType;
      /// <summary>
      /// Looked up whether or not custom serializers are active; callers check
      /// ignoreCustomSerializers before using it.
      /// </summary>
      public ICustomSerializer customSerializer;
    }





    /// <summary>
    /// Returns the entry from the active cache, building it on first use.
    /// </summary>
    ExtendedType GetExtendedType( Type type )
    {
      G2Debug.Assert( type != null );

      return extendedTypesCache.GetValue(type, () =>
                                               {
                                                 var size = SizeOf(type);
                                                 var alignment = AlignmentOf(type);

                                                 var _isOverridable = IsOverridable(type);
                                                 var wireType = _isOverridable ? OverrideType( type ) : null;
                                                 // Recursive: the wire type gets its own entry in the
                                                 // same cache.
                                                 var wireExtendedType = _isOverridable ? GetExtendedType( wireType ) : null;

                                                 var _isPrimitive = type.IsPrimitive;
                                                 var _isPointerType = type == typeof( Pointer );
                                                 var _isMutable = mutableTypes.Contains(type);


                                                 var _isArray = type.IsArray;
                                                 var _isByteArray = type == typeof( byte[] );

                                                 var elemInfo = type.IsArray ? GetElementInfo( type ) : null;

                                                 var elemSize = type.IsArray ? SizeOf( elemInfo.effectiveType ) : -1;
                                                 var arrayAlignment = type.IsArray ? AlignmentOf( elemInfo.effectiveType ) : -1;

                                                 // Any class or value type that is not overridden,
                                                 // primitive, an array or Pointer is handled field by
                                                 // field.
                                                 var _isClassOrStructOrEnum = !_isOverridable &&
                                                                              !type.IsPrimitive &&
                                                                              !type.IsArray &&
                                                                              type != typeof( Pointer ) &&

                                                                              type.IsClass | type.IsValueType

                                                  ;
                                                 var fields = _isClassOrStructOrEnum ? GetFields( type ) : null;

                                                 var genericType =
                                                   type.IsGenericType ? type.GetGenericTypeDefinition() : type;

                                                 var customSerializer =
                                                   customSerializerToOverride.ContainsKey( genericType )
                                                     ? customSerializerToOverride[genericType]
                                                     : null;

                                                 return new ExtendedType
                                                 {
                                                   type = type,

                                                   size = size,
                                                   alignment = alignment,

                                                   isOverridable = _isOverridable,
                                                   wireType = wireType,
                                                   wireExtendedType = wireExtendedType,

                                                   isPrimitive = _isPrimitive,
                                                   isPointerType = _isPointerType,
                                                   isMutable = _isMutable,


                                                   isArray = _isArray,
                                                   isByteArray = _isByteArray,
                                                   elemInfo = elemInfo,
                                                   elemSize = elemSize,
                                                   arrayAlignment = arrayAlignment,

                                                   isClassOrStructOrEnum = _isClassOrStructOrEnum,
                                                   fields = fields
                                                   ,

                                                   genericType = genericType,
                                                   customSerializer = customSerializer
                                                 };
                                               } );
    }

    /// <summary>
    /// New dictionaries replace the old ones, and the active cache is repointed according to the
    /// current mode.
    /// </summary>
    void ClearCaches()
    {
      overriddenTypesCache = new Dictionary<Type, ExtendedType>();
      nonOverriddenTypesCache = new Dictionary<Type, ExtendedType>();

      extendedTypesCache = ignoreCustomSerializers ? nonOverriddenTypesCache : overriddenTypesCache;
    }
    #endregion
  }
}
