/*
 * Packs a behavior tree source resource into a binary target resource. PackResource lowercases
 * both IDs and parses the source through the shared parser singleton. It then serializes the
 * compiled tree to bytes, stores those bytes in a container together with a map given to the
 * condition serializer, and serializes the container into the target. When parsing yields no root,
 * it instead prints the sorted lists of missing behavior and condition types and definitions that
 * the parser collected. It succeeds only when there is a root, no exception is thrown and there
 * are zero parse errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.Trace;

namespace BehaviorTreePacker
{
	public class BehaviorTreeAndMapPacker : IResourcePacker
	{
		public bool PackResource(IResourcePackerContext context, ResourceID source, ResourceID target, Dictionary<string, string> options)
		{
			// Lowercasing makes IDs that differ only in case refer to the same resource.
			source = new ResourceID(source.ToString().ToLowerInvariant());
			target = new ResourceID(target.ToString().ToLowerInvariant());

			try
			{
				// A missing "t" key throws KeyNotFoundException, which is not an
				// ApplicationException, so it escapes the catch below.
				string resourceType = options["t"];
				// Only the presence of "bigendian" matters; its value is ignored.
				Endianness endianness = options.ContainsKey("bigendian") ? Endianness.BigEndian : Endianness.LittleEndian;

				// The parser is a shared instance, so its context is set before Parse, and the
				// Missing collections read in the else branch come from this same instance.
				BehaviorTreeParser.Instance.Context = context;
				BehaviorTree behaviorTree = BehaviorTreeParser.Instance.Parse(source);

				SerializedBehaviorTreeContainer container = new SerializedBehaviorTreeContainer();
				container.Map = new BehaviorTreeMap();

				if (behaviorTree.Root != null)
				{
					try
					{
						// The tree is serialized on its own first so its bytes can fill the
						// container's SerializedBehaviorTree field before the container itself is
						// serialized.
						using (MemoryStream treeStream = new MemoryStream())
						{
							BinarySerializer ser = new BinarySerializer(new BinarySerializer.Settings { targetEndianness = endianness });
							ser.RegisterCustomSerializer(new ListToTArrayRefCustomSerializer());
							ser.RegisterCustomSerializer(new StringToZStringCustomSerializer());
							// The condition serializer receives the container's map, which is
							// serialized with the container in the second pass.
							ser.RegisterCustomSerializer(new BehaviorTreeConditionSerializer(container.Map));
							ser.Serialize(behaviorTree.CompiledTree, treeStream);

							container.SerializedBehaviorTree = treeStream.ToArray();
						}

						using (MemoryStream bufferStream = new MemoryStream())
						{
							BinarySerializer ser = new BinarySerializer(new BinarySerializer.Settings { targetEndianness = endianness });
							ser.RegisterCustomSerializer(new ListToArrayCustomSerializer());
							ser.Serialize(container, bufferStream);

							using (Stream targetStream = Singleton<ResourceDatabase>.Instance.CreateResource(target))
							{
								ResourceHeader header = new ResourceHeader("AIBX", resourceType);
								// DataSize is the byte length of the serialized container.
								header.DataSize = (int)bufferStream.Length;
								bufferStream.WriteTo(targetStream);
							}
						}

						Singleton<ResourceDatabase>.Instance.RegisterDynamicDependencies(behaviorTree.resourceDependencies);
						// Output is written even when parse errors were counted; the return value
						// is how those errors are reported as a failure.
						return behaviorTree.Errors == 0;
					}
					catch (Exception exc)
					{
						// When parse errors were already counted, the exception text is
						// suppressed, but the result is still false.
						if (behaviorTree.Errors == 0)
							Console.Error.WriteLine(exc.ToString());
						return false;
					}
				}
				else
				{
					// With no root, the output is sorted so it is stable; type names are joined
					// with ",\n" and definitions with blank lines between them.
					if (BehaviorTreeParser.Instance.MissingBehaviorTypes.Count != 0)
					{
						Console.WriteLine("The following behavior types were missing. Add them to EBehaviorType in behavior.h:");
						var s = BehaviorTreeParser.Instance.MissingBehaviorTypes.ToArray();
						Array.Sort(s);
						string sm = string.Join(",\n", s);
						Console.WriteLine(sm);
						Console.WriteLine();
					}

					if (BehaviorTreeParser.Instance.MissingBehaviorDefinitions.Count != 0)
					{
						Console.WriteLine("The following behavior structs were missing. Here is a guess about how they should look, based on their usage in the behavior tree:");
						var s = BehaviorTreeParser.Instance.MissingBehaviorDefinitions.ToArray();
						Array.Sort(s);
						string sm = string.Join("\n\n", s);
						Console.WriteLine(sm);
						Console.WriteLine();
					}

					if (BehaviorTreeParser.Instance.MissingConditionTypes.Count != 0)
					{
						Console.WriteLine("The following condition types were missing. Add them to EConditionType in conditions.h:");
						var s = BehaviorTreeParser.Instance.MissingConditionTypes.ToArray();
						Array.Sort(s);
						string sm = string.Join(",\n", s);
						Console.WriteLine(sm);
						Console.WriteLine();
					}

					if (BehaviorTreeParser.Instance.MissingConditionDefinitions.Count != 0)
					{
						Console.WriteLine("The following behavior structs were missing. Here is a guess about how they should look, based on their usage in the behavior tree:");
						var s = BehaviorTreeParser.Instance.MissingConditionDefinitions.ToArray();
						Array.Sort(s);
						string sm = string.Join("\n\n", s);
						Console.WriteLine(sm);
						Console.WriteLine();
					}
				}
			}
			catch (ApplicationException exc)
			{
				TraceSink.TraceError("AIBehaviorTreePacker", exc.Message);
			}

			// Reached after a missing root or a logged ApplicationException.
			return false;
		}
	}

}
