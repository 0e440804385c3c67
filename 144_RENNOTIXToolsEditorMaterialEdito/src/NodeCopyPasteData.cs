/*
 * Turns a list of material editor nodes into copy-and-paste text and back. ToString writes every
 * node as XML inside one CopyData element, and the string constructor reads that shape back. While
 * parsing, each pasted node gets a fresh Tag. Every connection with both ends inside the pasted
 * set gets a fresh shared guid, and every other connection is dropped. Any failure leaves Nodes
 * null instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using System.Xml;
using RENNOTIX.Tools.MaterialEditorModel;
using RENNOTIX.Tools.CommandSystem;

namespace RENNOTIX.Tools.Editor.MaterialEditor
{
	public class NodeCopyPasteData
	{
		#region Private /Static data
		/// <summary>
		/// Null after a failed parse, so callers must check it before use.
		/// </summary>
		List<INode> nodes = null;
		/// <summary>
		/// A single serializer for Node, shared by reading and writing.
		/// </summary>
		static readonly XmlSerializer nodeSerializer = new XmlSerializer(typeof(Node));
		#endregion

		#region Public interface

		public List<INode> Nodes{
			get { return nodes; }
			set { nodes = value; }
		}
		public NodeCopyPasteData(List<INode> nodes) {
			this.nodes = nodes;
		}
		public NodeCopyPasteData(string s) {
			try {
				// Text is read directly as characters, so non-ASCII characters in the pasted
				// text are kept when parsing.
				var stringStream = new StringReader(s);
				var reader = XmlReader.Create(stringStream);
				// Throws if the text does not begin with a CopyData element; the catch below turns
				// that into null nodes.
				reader.ReadStartElement("CopyData");
				var remapping = new Dictionary<Guid, Guid>();
				var inConnections = new HashSet<Guid>();
				var outConnections = new HashSet<Guid>();
				var exposeConnections = new HashSet<Guid>();
				var referenceConnections = new HashSet<Guid>();
				nodes = new List<INode>();
				// Stops at the first element that is not a serialized Node, normally the closing
				// CopyData tag.
				while(nodeSerializer.CanDeserialize(reader)) {
					var newNode = (INode)nodeSerializer.Deserialize(reader);
					// A new Tag keeps pasted copies from sharing identity with the nodes they were
					// copied from.
					var newGuid = Guid.NewGuid();
					remapping[newNode.Tag] = newGuid;
					newNode.Tag = newGuid;
					nodes.Add(newNode);
					foreach (InputConnector c in newNode.inputConnectors) {
						foreach (var guid in c.ConnectionGuid)
						{
							inConnections.Add(guid);
						}
					}
					foreach (OutputConnector c in newNode.outputConnectors)
					{
						foreach (var guid in c.ConnectionGuid)
						{
							outConnections.Add(guid);
						}
					}
					foreach (ExposeConnector c in newNode.exposeConnectors)
					{
						foreach (var guid in c.ConnectionGuid)
						{
							exposeConnections.Add(guid);
						}
					}
					foreach (ReferenceConnector c in newNode.referenceConnectors)
					{
						foreach (var guid in c.ConnectionGuid)
						{
							referenceConnections.Add(guid);
						}
					}
				}
				reader.Close();
				// remap connections
				var connectionRemapping = new Dictionary<Guid, Guid>();
				// for every pair of connections that exist, remap the serialized pair
				foreach (var guid in inConnections.Intersect(outConnections))
				{
					connectionRemapping[guid] = Guid.NewGuid();
				}
				foreach (var guid in referenceConnections.Intersect(exposeConnections))
				{
					connectionRemapping[guid] = Guid.NewGuid();
				}
				foreach (Node n in nodes)
				{
					foreach (InputConnector c in n.inputConnectors)
					{
						// Guids without a mapping are filtered out, which cuts links to nodes that
						// were not pasted.
						c.ConnectionGuid = c.ConnectionGuid.Where(guid => connectionRemapping.ContainsKey(guid)).Select(guid => connectionRemapping[guid]).ToList();
					}
					foreach (OutputConnector c in n.outputConnectors)
					{
						c.ConnectionGuid = c.ConnectionGuid.Where(guid => connectionRemapping.ContainsKey(guid)).Select(guid => connectionRemapping[guid]).ToList();
					}
					foreach (ExposeConnector c in n.exposeConnectors)
					{
						c.ConnectionGuid = c.ConnectionGuid.Where(guid => connectionRemapping.ContainsKey(guid)).Select(guid => connectionRemapping[guid]).ToList();
					}
					foreach (ReferenceConnector c in n.referenceConnectors)
					{
						c.ConnectionGuid = c.ConnectionGuid.Where(guid => connectionRemapping.ContainsKey(guid)).Select(guid => connectionRemapping[guid]).ToList();
					}
					// Called only after all four connector lists of this node have been rewritten.
					n.RebuildConnectorOwnership();
				}
			}
			catch (Exception) {
				// something went wrong
				nodes = null;
			}
		}

		public override string ToString() {
			var sb = new StringBuilder();
			var settings = new XmlWriterSettings();
			settings.Indent = true;
			settings.IndentChars = "    ";
			// No XML declaration, so the output starts directly at CopyData, which is what the
			// parser expects.
			settings.OmitXmlDeclaration = true;
			settings.Encoding = Encoding.ASCII;
			var writer = XmlWriter.Create(sb,settings);
			writer.WriteStartElement("CopyData");
			foreach (Node n in nodes) {
				nodeSerializer.Serialize(writer, n);
			}
			writer.WriteEndElement();
			writer.Flush();
			return sb.ToString();
		}
		#endregion
	}
}
