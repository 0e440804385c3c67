/*
 * Reads and writes a simple binary format on streams: an int is four bytes in BitConverter's
 * platform byte order, a string is its length as an int followed by one ASCII byte per character,
 * a ResourceID is its lowercase URI as a string, and a collection is a count followed by each
 * element through a caller-supplied delegate. Reads must use the same order and element delegates
 * as the writes that produced the stream. Debug asserts keep lengths and counts below 1024 * 1024.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Data;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.G2Utility {
  public class SerializationHelper {
    /// <summary>
    /// Serialization helper class that serializes/deserializes objects/collections
    /// and does error checking during deserialize in debug mode.
    /// There are other Serialization Util functions in SerializationUtil class.
    /// </summary>
    public static void SerializeInt(Stream stream, int value) {
      stream.Write(BitConverter.GetBytes(value), 0, sizeof(int));
    }

    public static int DeserializeInt(Stream stream) {
      Byte[] header = new Byte[sizeof(int)];
      StreamUtil.ReadAll(stream, header, sizeof(int));
      return BitConverter.ToInt32(header, 0);
    }

    public static void SerializeString(Stream stream, String value) {
      G2Debug.Assert(value.Length < 1024 * 1024);

      SerializeInt(stream, value.Length);

      // One byte per character because ASCII encodes each as a single byte, so the byte count
      // matches the length prefix written above.
      Byte[] byteArray = new byte[value.Length];
      Encoding.ASCII.GetBytes(value, 0, value.Length, byteArray, 0);
      stream.Write(byteArray, 0, byteArray.Length);
    }

    public static String DeserializeString(Stream stream) {
      int length = DeserializeInt(stream);

      G2Debug.Assert(length < 1024 * 1024);

      Byte[] byteArray = new byte[length];
      StreamUtil.ReadAll(stream, byteArray, length);
      return Encoding.ASCII.GetString(byteArray, 0, length);
    }

    public static void SerializeResourceID(Stream stream, ResourceID value) {
      // Writing the lowercase form means the id read back is always built from lowercase text.
      SerializeString(stream, value.LowerCaseURI);
    }

    public static ResourceID DeserializeResourceID(Stream stream) {
      return new ResourceID(SerializationHelper.DeserializeString(stream));
    }

    /// <summary>
    /// Serializes/Deserializes a collection of items using a serializer/deserializer and 
    /// efficiently stores count information.
    /// </summary>
    public static void SerializeCollection<ElementType>(
        Stream stream, ICollection<ElementType> collection, Action<Stream, ElementType> elementSerializer) {

      if (collection == null) {
        // A null collection is written as count zero, so it reads back the same as an empty one.
        SerializeInt(stream, 0);
      } else {
        SerializeInt(stream, collection.Count);

        foreach (ElementType element in collection) {
          elementSerializer(stream, element);
        }
      }
    }
    // Adds the stored items to an existing collection, which keeps its own comparer.
    public static void DeserializeIntoCollection<ElementType>(
        Stream stream, ICollection<ElementType> collection, Func<Stream, ElementType> producer) {

      int count = DeserializeInt(stream);

      G2Debug.Assert(count < 1024 * 1024);

      for (int i = 0; i < count; ++i) {
        // Items go through the target's own Add, so a set may drop duplicates and end with fewer
        // than count items.
        collection.Add(producer(stream));
      }
    }
    // T can be a List<ElementType> or any other ICollection<ElementType> that supports Add
    public static void DeserializeIntoCollection<ElementType, T>(
        Stream stream, out T collection, Func<Stream, ElementType> producer, bool useIgnoreCaseComparer = false) where T : ICollection<ElementType> {

      int count = DeserializeInt(stream);

      G2Debug.Assert(count < 1024 * 1024);

      if (count > 0) {
        Type collectionType = typeof(T);
        // Looks for a capacity constructor, or capacity plus string comparer when
        // useIgnoreCaseComparer is set; for example, List<string> without the flag is created with
        // capacity count.
        var constructor = useIgnoreCaseComparer ? collectionType.GetConstructor(new Type[]{ typeof(int), typeof(IEqualityComparer<string>) }) : collectionType.GetConstructor(new Type[]{ typeof(int) });

        if (constructor == null) {
          // Without a matching constructor, falls back to the parameterless one or to one taking
          // only the comparer.
          collection = useIgnoreCaseComparer ? (T)Activator.CreateInstance(collectionType, StringComparer.OrdinalIgnoreCase) : (T)Activator.CreateInstance(collectionType);
        } else {
          collection = useIgnoreCaseComparer ? (T)constructor.Invoke(new object[] {count, StringComparer.OrdinalIgnoreCase}) : (T)constructor.Invoke(new object[] {count});
        }
      } else {
        // With count zero no instance is created, so a class collection such as List comes back
        // null, not empty.
        collection = default(T);
      }

      for (int i = 0; i < count; ++i) {
        collection.Add(producer(stream));
      }
    }
  }
} // namespace RENNOTIX.Tools.G2Utility
