/*
 * Checks the material editor's graph commands and its copy-and-paste format without a resource
 * server. The commands run through the global command manager against a GraphBinder, which keeps a
 * material document and its two graphs in step, and undo and redo must restore both. The copy test
 * serializes nodes to text and parses them back, and checks which connection ids survive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.MaterialEditor;
using RENNOTIX.Tools.Editor.MaterialEditor.GraphCommands;
using RENNOTIX.Tools.GraphControl;
using RENNOTIX.Tools.MaterialEditorModel;

namespace Tests.MaterialEditor
{
	/// <summary>
	/// Tests that use commands set a command context first and destroy it in finally, because
	/// CommandManager holds it globally.
	/// </summary>
	[TestFixture]
	public class MaterialEditorTests
	{
		// Nodes get their template directly, so no template list is read from the resource server.
		static Node MakeNode(string name)
		{
			// Each call builds a new "Mul" template with one float input "a", default "1", and one
			// float output "o".
			var template = new NodeTemplate(null, "Mul", NodeTemplate.eNODETYPE.HLSL, "Math", "Multiply");
			template.InputConnectors.Add(new NodeTemplate.Connector(template, "a", "float", "1", "float", "", "", "", "basic", new List<string>()));
			template.OutputConnectors.Add(new NodeTemplate.Connector(template, "o", "float", "", "float", "", "", "", "basic", new List<string>()));
			return new Node(template, name);
		}

		[Test]
		public void GraphCommandsChangeDocumentAndGraphAndUndoRestoresBoth()
		{
			// Executing, undoing and redoing all use this context.
			CommandManager.SetCommandContext(new CommandContext());
			try
			{
				var binder = new GraphBinder();
				// The first control backs Graph and the second backs GraphVS; pixel-shader nodes
				// are looked up in Graph below.
				binder.Bind(new GraphControl(), new GraphControl());
				binder.SetDocument(new MaterialDocument());
				INode node = MakeNode("m1");

				// A pixel-shader node goes into the document and Graph only, and GraphVS is
				// checked to have no element for it.
				CommandManager.ExecuteCommand(new AddNode(binder, node, ShaderType.PixelShader));
				IElement element = binder.Graph.FindElementFromTag(node);
				Assert.IsNotNull(element);
				Assert.IsNull(binder.GraphVS.FindElementFromTag(node));
				Assert.IsTrue(binder.Document.NodeElements.Contains(node));
				// Inputs sit on the left of the element and outputs on the right.
				Assert.IsNotNull(element.GetPinFromDisplayName(Placement.Left, "a"));
				Assert.IsNotNull(element.GetPinFromDisplayName(Placement.Right, "o"));

				CommandManager.ExecuteCommand(new RenameNode(binder, node, "mix", ShaderType.PixelShader));
				CommandManager.ExecuteCommand(new SetProperty(binder, node, node.inputConnectors[0], "0.5"));
				Assert.AreEqual("mix", node.DisplayName);
				// The header ends with the display name, so the rename is checked on the element
				// as well.
				StringAssert.EndsWith(" mix", element.Header);
				Assert.AreEqual("0.5", node.inputConnectors[0].GetValue());

				// Undo runs in reverse order: the property first, then the rename, then the add.
				CommandManager.Undo();
				Assert.AreEqual("1", node.inputConnectors[0].GetValue());
				CommandManager.Undo();
				Assert.AreEqual("m1", node.DisplayName);
				StringAssert.EndsWith(" m1", element.Header);
				CommandManager.Undo();
				Assert.IsFalse(binder.Document.NodeElements.Contains(node));
				// Undoing the add removes the node from both the document and the graph.
				Assert.IsNull(binder.Graph.FindElementFromTag(node));

				// Redo rebuilds the element with its pins on the same sides.
				CommandManager.Redo();
				// Redo rebuilds the same node object, so the check is by reference.
				Assert.IsTrue(binder.Document.NodeElements.Contains(node));
				Assert.IsNotNull(binder.Graph.FindElementFromTag(node).GetPinFromDisplayName(Placement.Left, "a"));
			}
			finally
			{
				CommandManager.DestroyCommandContext();
			}
		}

		[Test]
		public void CopiedNodesKeepInnerLinksUnderNewIdsAndDropOuterOnes()
		{
			Node a = MakeNode("a");
			Node b = MakeNode("b");
			// inner links a's output to b's input; outer links a's input to a node that is not
			// copied.
			Guid inner = Guid.NewGuid();
			Guid outer = Guid.NewGuid();
			a.Tag = Guid.NewGuid();
			b.Tag = Guid.NewGuid();
			a.outputConnectors[0].ConnectionGuid.Add(inner);
			b.inputConnectors[0].ConnectionGuid.Add(inner);
			a.inputConnectors[0].ConnectionGuid.Add(outer);

			// Copying goes out to text and back in, as it would through a clipboard.
			string text = new NodeCopyPasteData(new List<INode> { a, b }).ToString();
			List<INode> pasted = new NodeCopyPasteData(text).Nodes;

			Assert.AreEqual(new[] { "a", "b" }, pasted.Select(n => n.Name).ToArray());
			// Pasted nodes get new tags, so they do not clash with the originals.
			Assert.AreNotEqual(a.Tag, pasted[0].Tag);
			Assert.AreNotEqual(b.Tag, pasted[1].Tag);
			// The inner link survives under a new id that both ends share.
			Guid link = pasted[0].outputConnectors[0].ConnectionGuid.Single();
			Assert.AreNotEqual(inner, link);
			Assert.AreEqual(link, pasted[1].inputConnectors[0].ConnectionGuid.Single());
			// The outer link has no copied partner, so it is dropped.
			Assert.IsEmpty(pasted[0].inputConnectors[0].ConnectionGuid);
			// Pasted connectors point back to their own new node.
			Assert.AreSame(pasted[1], pasted[1].inputConnectors[0].Owner);

			// Text that is not copy data gives null Nodes instead of throwing.
			Assert.IsNull(new NodeCopyPasteData("not a copy").Nodes);
		}
	}
}
