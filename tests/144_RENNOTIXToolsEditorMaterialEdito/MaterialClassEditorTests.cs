using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using NUnit.Framework;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.MaterialEditor;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.GraphControl;
using RENNOTIX.Tools.MaterialEditorModel;

namespace Tests.ResourceLoading.MaterialEditor
{
	[TestFixture]
	public class MaterialClassEditorTests
	{
		/// <summary>
		/// A shader document with a node whose template the node list no longer has opens: the
		/// node is reported and left out of the graph (the PSIn/VSOut lookups read the missing
		/// template's name and threw a NullReferenceException first). A file opened next that is no
		/// material file is reported and leaves that document in view (its graphs were emptied
		/// while it stayed the editor's document).
		/// </summary>
		[Test]
		public void OpeningADocumentWithANodeOfAMissingTemplateReportsItAndOpens()
		{
			NodeTemplateCollection.ClearInstance();
			var source = new MaterialDocument { DocumentVersion = MaterialDocument.CURRENT_VERSION };
			var gone = new Node { Name = "Gone1", sNodeTemplate = "Gone" };
			gone.inputConnectors.Add(new InputConnector { Name = "a", Value = "1" });
			source.AddPSNodeToDocument(gone);
			source.AddVSNodeToDocument(new Node { Name = "GoneVS1", sNodeTemplate = "GoneVS" });
			var stream = new MemoryStream();
			new XmlSerializer(typeof(MaterialDocument)).Serialize(stream, source);
			var id = new ResourceID("[assembly:/materials/gone.materialclass].pc_material");
			LoopbackResourceServer.Add(id, Encoding.UTF8.GetString(stream.ToArray()));

			int boxes = 0;
			CommandManager.SetCommandContext(new CommandContext());
			try
			{
				using (var editor = new MaterialClassEditor())
				using (var timer = new Timer { Interval = 200 })
				{
					// The editor reports the pruned nodes in message boxes; this closes them.
					timer.Tick += (s, e) =>
					{
						foreach (Form form in Application.OpenForms.Cast<Form>().Where(form => form.Modal).ToList())
						{
							form.Close();
							boxes++;
						}
					};
					timer.Start();
					editor.OpenDocument(id);

					Assert.AreEqual("gone.materialclass].pc_material - Shader Editor", editor.Text);
					Assert.AreEqual(id, editor.Document.FileID);
					Assert.AreEqual(2, boxes);

					var instance = new ResourceID("[assembly:/materials/gone.mi].pc_material");
					LoopbackResourceServer.Add(instance, "<MaterialInstance />");
					MaterialDocument opened = editor.Document;
					editor.OpenDocument(instance);
					Assert.AreEqual(3, boxes);
					Assert.AreSame(opened, editor.Document);
					var binder = (GraphBinder)typeof(MaterialClassEditor).GetField("graphBinder", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(editor);
					Assert.IsNotNull(binder.Graph.FindElementFromTag(opened.NodeElements.Single(node => node.nodeTemplate != null && node.nodeTemplate.Name == "PSIn")));

					var text = new ResourceID("[assembly:/materials/notes.materialclass].pc_material");
					LoopbackResourceServer.Add(text, "not a material");
					editor.OpenDocument(text);
					Assert.AreEqual(4, boxes);
					Assert.AreSame(opened, editor.Document);
				}
			}
			finally
			{
				CommandManager.DestroyCommandContext();
			}
		}

		/// <summary>
		/// A shader document with a vertex-shader output node but no pixel-shader input node opens
		/// with a new input node carrying the vertex outputs as pins (the required pins were put
		/// on the new node's graph element before it was loaded, a NullReferenceException).
		/// </summary>
		[Test]
		public void OpeningADocumentWithoutAPixelShaderInputAddsOneWithTheVertexOutputs()
		{
			NodeTemplateCollection.ClearInstance();
			var source = new MaterialDocument { DocumentVersion = MaterialDocument.CURRENT_VERSION };
			source.AddVSNodeToDocument(new Node { Name = "Output", sNodeTemplate = "VSOut" });
			var stream = new MemoryStream();
			new XmlSerializer(typeof(MaterialDocument)).Serialize(stream, source);
			var id = new ResourceID("[assembly:/materials/noinput.materialclass].pc_material");
			LoopbackResourceServer.Add(id, Encoding.UTF8.GetString(stream.ToArray()));

			CommandManager.SetCommandContext(new CommandContext());
			try
			{
				// The steps of the shader editor's OpenDocument; a second editor window cannot start in
				// one process, as its actions are registered once.
				var binder = new GraphBinder();
				binder.Bind(new GraphControl(), new GraphControl());
				binder.SetDocument(MaterialDocument.Load(id));

				INode input = binder.Document.NodeElements.Single(node => node.nodeTemplate.Name == "PSIn");
				IElement element = binder.Graph.FindElementFromTag(input);
				foreach (string pin in new[] { "Position", "VertexColor", "Normal", "Binormal", "Tangent", "TexCoords0", "TexBlendFactor" })
					Assert.IsNotNull(element.GetPinFromDisplayName(Placement.Right, pin), pin);
			}
			finally
			{
				CommandManager.DestroyCommandContext();
			}
		}
	}
}
