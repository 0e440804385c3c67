/*
 * Holds a typed list of root resource nodes and writes it to and reads it from an XML element
 * whose text is the root IDs, each followed by an asterisk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Apps.CreateResourcePackages
{
	public class Partition
	{
		public PartitionType Type { get; private set; }

		public List<ResourceNode> RootNodes { get; private set; }

		public void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement("Partition");
			writer.WriteAttributeString("Type", Type.ToString());
			foreach (var node in RootNodes)
			{
				writer.WriteString(node.ResourceID.ToString());
				writer.WriteString("*");
			}
			writer.WriteEndElement();
		}

		public static Partition CreateFromXML(XmlReader reader, Dictionary<string, ResourceNode> nodeDictionary)
		{
			// The reader must be positioned on the Partition element so that its Type attribute
			// can be read.
			PartitionType type = (PartitionType)Enum.Parse(typeof(PartitionType), reader.GetAttribute("Type"));

			reader.MoveToContent();
			string rawRoots = reader.ReadElementContentAsString();
			reader.MoveToContent();

			// Removing empty entries drops the empty piece after the trailing asterisk, so "a*b*"
			// yields "a" and "b"; each must be a key of nodeDictionary or the lookup throws.
			string[] split = rawRoots.Split(new char[] { '*' }, StringSplitOptions.RemoveEmptyEntries);
			List<ResourceNode> rootNodes = split.Select(s => nodeDictionary[s]).ToList();

			return new Partition
			{
				Type = type,
				RootNodes = rootNodes
			};
		}

		public static async Task<Partition> CreateAsync(PartitionType type, List<ResourceID> rootIDs)
		{
			// All nodes are created concurrently, and Task.WhenAll returns the results in the
			// order of rootIDs.
			var nodeTasks = rootIDs.Select(ResourceNode.CreateAsync).ToList();
			ResourceNode[] nodes = await Task.WhenAll(nodeTasks).ConfigureAwait(false);

			if (nodes.Any(c => c == null))
			{
				throw new Exception("Root could not be created");
			}

			return new Partition
			{
				RootNodes = nodes.ToList(),
				Type = type
			};
		}
	}
}
