/*
 * Builds a directed graph in memory from nodes, links and categories and serializes it as DGML
 * XML. The Add methods only append to lists. Each Write call copies the lists into a Graph
 * snapshot and serializes it with an XmlSerializer whose root is renamed to DirectedGraph in the
 * DGML namespace. Write(filename) produces indented output, while Write(Stream) writes to the
 * caller's stream and leaves it open.
 */
using System.Drawing;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

// For DGML format reference
// http://msdn.microsoft.com/en-us/library/ee358704.aspx

namespace RENNOTIX.Tools.G2Utility {
	public class Dgml {

		#region Serializable structs

		public struct Node {
			[XmlAttribute]
			public string Id;
			[XmlAttribute]
			public string Label;
			[XmlAttribute]
			public string Description;
			[XmlAttribute]
			public string Category;

			[XmlAttribute]
			public string Stroke;
			[XmlAttribute]
			public string StrokeThickness;
			const string BOLD_STROKE_COLOR = "Black";
			const string BOLD_STROKE_THICKNESS = "2";

			public Node(string id, string label, string description = null, string category = null, bool bold = false) {
				this.Id = id;
				this.Label = label;
				this.Description = description;
				this.Category = category;

				// Bold nodes get a black stroke with thickness 2. Otherwise both stay null, and
				// XmlSerializer omits null attributes, so plain nodes carry no stroke at all.
				this.Stroke = bold ? BOLD_STROKE_COLOR : null;
				this.StrokeThickness = bold ? BOLD_STROKE_THICKNESS : null;
			}
		}

		public struct Link {
			[XmlAttribute]
			public string Source;
			[XmlAttribute]
			public string Target;
			[XmlAttribute]
			public string Label;

			public Link(string source, string target, string label = null) {
				this.Source = source;
				this.Target = target;
				this.Label = label;
			}
		}
		
		public struct Category {
			[XmlAttribute]
			public string Id;
			[XmlAttribute]
			public string Label;
			[XmlAttribute]
			public string Background;

			public Category(string id, string label, Color background) {
				this.Id = id;
				this.Label = label;
				// Color.Name gives a known color's name, such as "Red" for Color.Red, and a hex
				// ARGB string for custom colors.
				this.Background = background.Name; // using color name to conveniently match with VSDGML format
			}
		}

		/// <summary>
		/// Each array serializes as a wrapper element such as Nodes, holding one child element per
		/// item.
		/// </summary>
		public struct Graph { // just a container for the particular serialization
			public Node[] Nodes;
			public Link[] Links;
			public Category[] Categories;
		}

		#endregion

		protected System.Collections.Generic.List<Node> Nodes {
			get; set;
		}
		protected System.Collections.Generic.List<Link> Links {
			get; set;
		}
		protected System.Collections.Generic.List<Category> Categories {
			get; set;
		}


		public Dgml() {
			this.Nodes = new System.Collections.Generic.List<Node>();
			this.Links = new System.Collections.Generic.List<Link>();
			this.Categories = new System.Collections.Generic.List<Category>();
		}

		public void AddNode(Node node) {
			Nodes.Add(node);
		}

		public void AddLink(Link link) {
			Links.Add(link);
		}

		public void AddCategory(Category category) {
			Categories.Add(category);
		}

		public void Write(string filename) {
			XmlSerializer serializer;
			var graph = this.CreateGraphAndSerializer(out serializer);
			var settings = new XmlWriterSettings { Indent = true };
			using (var writer = XmlWriter.Create(filename, settings)) {
				serializer.Serialize(writer, graph);
			}
		}

		public void Write(Stream stream) {
			XmlSerializer serializer;
			var graph = this.CreateGraphAndSerializer(out serializer);
			serializer.Serialize(stream, graph);
		}

		/// <summary>
		/// Returns an open stream that the caller owns and must dispose, so it can be passed
		/// straight to Write(Stream).
		/// </summary>
		public static FileStream CreateTemporaryFile(out string filename) {
			filename = FileUtil.GetTempFileNameWithExtension("dgml");
			return File.Create(filename);
		}

		private Graph CreateGraphAndSerializer(out XmlSerializer serializer) {
			var graph = new Graph {
				Nodes = Nodes.ToArray(),
				Links = Links.ToArray(),
				Categories = Categories.ToArray()
			};

			var xmlRoot = new XmlRootAttribute {
				ElementName = "DirectedGraph",
				Namespace = "http://schemas.microsoft.com/vs/2009/dgml"
			};

			// A new serializer is built on each call because the root override changes the element
			// name and namespace used for Graph.
			serializer = new XmlSerializer(typeof(Graph), xmlRoot);
			return graph;
		}
	
	}
}
