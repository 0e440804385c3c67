/*
 * Exercises the exchange layer. BinarySerializer is tested in both byte orders and with the custom
 * serializers an engine connection registers. G2XmlSerializer is tested with typed and untyped
 * values and under a comma-decimal culture. TypeManager is tested on its mapping between CLR types
 * and G2 names. The Serializable classes at the top serve as payloads, each shaped for particular
 * tests. The last test runs inside an AppDomain of its own while other threads define dynamic
 * assemblies.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using NUnit.Framework;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.G2Utility;

namespace Tests.Exchange
{
	/// <summary>
	/// G2Type gives the class the G2 name STestRecord, which TypeManager resolves only after
	/// ScanForTypes.
	/// </summary>
	[Serializable, G2Type("STestRecord")]
	public class TestRecord
	{
		public int id;
		public float weight;
		public string name;
		public ushort flags;
	}

	[Serializable]
	public class TestMessage
	{
		public List<object> arguments;
		public Dictionary<string, int> counts;
		public ResourceID resource;
		public Vector3 position;
		public MD5 hash;
		/// <summary>
		/// This field is left null, and the round trip must bring it back as null.
		/// </summary>
		public object nothing;
	}

	[Serializable]
	public class TestVariantHolder
	{
		public object value;
		public List<object> values;
	}

	[Serializable]
	public class TestTypeNames
	{
		public TypeName first;
		public TypeName second;
		/// <summary>
		/// Set to the empty string so that it can be told apart from the second name after the
		/// round trip.
		/// </summary>
		public TypeName none;
	}

	[Serializable]
	public class TestChars
	{
		public char c;
		public char d;
		/// <summary>
		/// A byte placed after the chars; its value read back shows whether the char fields were
		/// consumed at the right width.
		/// </summary>
		public byte after;
	}

	[Serializable]
	public class TestNode
	{
		public int value;
		/// <summary>
		/// The Pointer attribute is on the field that the cyclic-graph test uses to refer back to
		/// the root.
		/// </summary>
		[BinarySerializer.Pointer] public TestNode next;
	}

	[Serializable]
	public class TestPlacement
	{
		public Vector3 position;
	}

	[TestFixture]
	public class ExchangeTests
	{
		[Test]
		public void BinarySerializerRoundTripsInBothByteOrders()
		{
			// id 0x01020304 has four distinct bytes, so their order in the output shows the byte
			// order: 01 02 03 04 for big endian, 04 03 02 01 for little endian.
			var record = new TestRecord { id = 0x01020304, weight = 2.5f, name = "crate", flags = 7 };
			foreach (Endianness endianness in new[] { Endianness.Little, Endianness.Big })
			{
				var serializer = new BinarySerializer(new BinarySerializer.Settings { targetEndianness = endianness });
				serializer.RegisterCustomSerializer(new StringToZStringCustomSerializer());
				byte[] data = serializer.Serialize(record);
				Assert.IsTrue(BinarySerializer.DataIsInBinaryFormat(data));

				byte[] id = endianness == Endianness.Big ? new byte[] { 1, 2, 3, 4 } : new byte[] { 4, 3, 2, 1 };
				Assert.IsTrue(Contains(data, id), "id in " + endianness + " byte order");

				var back = serializer.Deserialize<TestRecord>(data);
				Assert.AreEqual(record.id, back.id);
				Assert.AreEqual(record.weight, back.weight);
				Assert.AreEqual(record.name, back.name);
				Assert.AreEqual(record.flags, back.flags);
			}
			// Twenty zero bytes are not recognized as serializer output.
			Assert.IsFalse(BinarySerializer.DataIsInBinaryFormat(new byte[20]));
		}

		/// <summary>The custom serializers that a native engine connection registers (RemoteCallManager).</summary>
		static BinarySerializer EngineSerializer()
		{
			var serializer = new BinarySerializer(new BinarySerializer.Settings { targetEndianness = Endianness.Big });
			serializer.RegisterCustomSerializer(new ListToTArrayCustomSerializer());
			serializer.RegisterCustomSerializer(new StringToZStringCustomSerializer());
			serializer.RegisterCustomSerializer(new ObjectToZVariantCustomSerializer());
			serializer.RegisterCustomSerializer(new TypenameToTypeIDCustomSerializer());
			return serializer;
		}

		[Test]
		public void BinarySerializerReadsBackNullVariants()
		{
			var serializer = EngineSerializer();
			// A null variant field, and a null inside a variant list next to a boxed 5, both come
			// back as null.
			var back = serializer.Deserialize<TestVariantHolder>(serializer.Serialize(new TestVariantHolder { value = null, values = new List<object> { 5, null } }));
			Assert.IsNull(back.value);
			CollectionAssert.AreEqual(new object[] { 5, null }, back.values);
		}

		[Test]
		public void BinarySerializerKeepsAnEmptyTypeNameApartFromTheSecondName()
		{
			var serializer = EngineSerializer();
			var back = serializer.Deserialize<TestTypeNames>(serializer.Serialize(new TestTypeNames { first = "int32", second = "float32", none = "" }));
			Assert.AreEqual("float32", (string)back.second);
			Assert.AreEqual("", (string)back.none);
		}

		[Test]
		public void BinarySerializerLaysOutCharsForTheCharsetInUse()
		{
			var serializer = new BinarySerializer(new BinarySerializer.Settings());
			var record = new TestChars { c = 'x', d = 'y', after = 7 };
			byte[] ansi = serializer.Serialize(record);
			var unicode = new BinarySerializer.Settings { targetCharset = System.Runtime.InteropServices.CharSet.Unicode };
			serializer.ChangeSettings(unicode);
			// After ChangeSettings the serializer writes exactly what a new serializer built with
			// the Unicode settings writes.
			CollectionAssert.AreEqual(new BinarySerializer(unicode).Serialize(record), serializer.Serialize(record));
			// The bytes written under default settings are read with the Unicode settings still in
			// place.
			var back = serializer.Deserialize<TestChars>(ansi);
			Assert.AreEqual('y', back.d);
			Assert.AreEqual(7, back.after);
		}

		[Test]
		public void BinarySerializerWritesAGraphWithABackReference()
		{
			var root = new TestNode { value = 1 };
			// root.next.next is root again, so the graph has a cycle, and only the binary-format
			// marker of the output is checked.
			root.next = new TestNode { value = 2, next = root };
			Assert.IsTrue(BinarySerializer.DataIsInBinaryFormat(EngineSerializer().Serialize(root)));
		}

		/// <summary>
		/// Tries every start index at which part still fits and compares byte by byte. For data of
		/// length 8 and a part of length 4, i runs from 0 to 4. An empty part matches at 0, and a
		/// part longer than data never matches.
		/// </summary>
		static bool Contains(byte[] data, byte[] part)
		{
			for (int i = 0; i + part.Length <= data.Length; i++)
			{
				int j = 0;
				while (j < part.Length && data[i + j] == part[j]) j++;
				if (j == part.Length) return true;
			}
			return false;
		}

		[Test]
		public void XmlSerializerRoundTripsTypedAndUntypedValues()
		{
			var message = new TestMessage
			{
				arguments = new List<object> { 5, "text", Guid.Empty, new ResourceID("assembly:/a/b.texture"), new List<string> { "x", "" } },
				counts = new Dictionary<string, int> { { "one", 1 }, { "two", 2 } },
				resource = new ResourceID("[assembly:/a/b.texture](AsColorMap).pc_tex"),
				position = new Vector3(1.5f, -2f, 3f),
				hash = new MD5(new byte[] { 1, 2, 3 }),
			};
			string xml = G2XmlSerializer.DefaultInstance.SerializeToString(message);
			// A Vector3 is written as its three components joined by commas.
			StringAssert.Contains("<position>1.5,-2,3</position>", xml);
			var back = G2XmlSerializer.DefaultInstance.DeserializeFromString<TestMessage>(xml);

			CollectionAssert.AreEqual(message.arguments, back.arguments);
			CollectionAssert.AreEqual(message.counts, back.counts);
			Assert.AreEqual(message.resource, back.resource);
			Assert.AreEqual(message.position, back.position);
			Assert.AreEqual(message.hash, back.hash);
			Assert.IsNull(back.nothing);
			// A SerializedValue holding a type name and a value text also round-trips when it is
			// declared as plain object.
			Assert.AreEqual(new SerializedValue("EType", "eValue"), G2XmlSerializer.DefaultInstance.DeserializeFromString<object>(G2XmlSerializer.DefaultInstance.SerializeToString<object>(new SerializedValue("EType", "eValue"))));
		}

		[Test]
		public void XmlSerializerWritesVectorsTheSameInACommaDecimalCulture()
		{
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			// de-DE writes 1.5 as 1,5, which would be ambiguous inside comma-joined vector text.
			// The original culture is restored in finally.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				string xml = G2XmlSerializer.DefaultInstance.SerializeToString(new TestPlacement { position = new Vector3(1.5f, -2f, 3f) });
				StringAssert.Contains("<position>1.5,-2,3</position>", xml);
				Assert.AreEqual(new Vector3(1.5f, -2f, 3f), G2XmlSerializer.DefaultInstance.DeserializeFromString<TestPlacement>(xml).position);
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}
		}

		[Test]
		public void TypeManagerKnowsTheHandlerTypesByG2Name()
		{
			// Built-in mappings answer without a scan. An unmapped type gives the name "unknown",
			// and an unmapped name gives null.
			Assert.AreEqual("ZResourceID", TypeManager.Instance.GetTypeName(typeof(ResourceID)));
			Assert.AreEqual(typeof(string), TypeManager.Instance.GetTypeFromName("ZString"));
			Assert.AreEqual("unknown", TypeManager.Instance.GetTypeName(typeof(TestMessage)));
			Assert.IsNull(TypeManager.Instance.GetTypeFromName("NoSuchType"));
			TypeManager.Instance.ScanForTypes();
			Assert.AreEqual(typeof(TestRecord), TypeManager.Instance.GetTypeFromName("STestRecord"));
		}

		/// <summary>
		/// While one thread defines an assembly by Reflection.Emit (the editor's window thread, in
		/// SerializedValueConverter), Mono's GetAssemblies on another (the editor's receive thread,
		/// looking up the G2 type of a remote call) can hand it back as a plain assembly, whose GetTypes
		/// aborts the process (the whole test run, unless TypeManager skips an assembly with no Location). A domain of its own keeps those
		/// assemblies. Where Mono hands back none within a minute (most runs on x86-64), the test cannot
		/// show the fault and ends inconclusive.
		/// </summary>
		[Test]
		public void TypeLookupAfterAnotherThreadDefinedADynamicAssembly()
		{
			// ApplicationBase is the test directory, so the new domain can load this test assembly
			// and NUnit.
			var domain = AppDomain.CreateDomain("dynamic", null, new AppDomainSetup { ApplicationBase = TestContext.CurrentContext.TestDirectory });
			try
			{
				domain.DoCallBack(() =>
				{
					// Many threads defining at once make the window between Mono's listing of a new
					// assembly and its registration wide enough to be hit within milliseconds.
					bool stop = false;
					var definers = new List<System.Threading.Thread>();
					// Sixteen threads each keep defining assemblies named Generated until stop is
					// set.
					for (int t = 0; t < 16; t++)
					{
						definers.Add(new System.Threading.Thread(() =>
						{
							while (!stop)
								AppDomain.CurrentDomain.DefineDynamicAssembly(new System.Reflection.AssemblyName("Generated"), System.Reflection.Emit.AssemblyBuilderAccess.RunAndSave);
						}));
						definers[t].Start();
					}
					var watch = System.Diagnostics.Stopwatch.StartNew();
					System.Reflection.Assembly plain = null;
					// Polls for up to 60 seconds for a Generated assembly reported as not dynamic.
					while (plain == null && watch.Elapsed.TotalSeconds < 60)
						plain = Array.Find(AppDomain.CurrentDomain.GetAssemblies(), a => !a.IsDynamic && a.GetName().Name == "Generated");
					// Every definer is stopped and joined before Assume can end the test, so no
					// definer is left running.
					stop = true;
					definers.ForEach(definer => definer.Join());
					Assume.That(plain, Is.Not.Null, "Mono handed back no dynamic assembly as a plain one in a minute");
					Assert.IsNull(TypeManager.Instance.GetTypeInfo("NoSuchType"));
				});
			}
			finally
			{
				// Unloading the domain discards every assembly that was defined during the test.
				AppDomain.Unload(domain);
			}
		}
	}
}
