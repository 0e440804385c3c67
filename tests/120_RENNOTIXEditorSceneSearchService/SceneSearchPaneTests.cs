/*
 * Tests the scene search panes and the conversion of search results into entity list items.
 * Helpers walk a control tree, wrap XML text in a reader placed on its root element, and turn
 * Validate's bool-plus-message result into null or the message. The simple, expression and
 * advanced panes are each checked by a round trip: state set from XML or an expression must come
 * back from CreateSearchExpression as the same expression text. The last test creates two includes
 * that include each other and checks that a search location is made in time, listing each include
 * once.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using NUnit.Framework;
using RENNOTIX.Editor.EntityListModel;
using RENNOTIX.Editor.SceneSearchService;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.SceneSearchEngine;

namespace Tests.SceneSearchService
{
	[TestFixture]
	public class SceneSearchPaneTests
	{
		static IEnumerable<Control> AllControls(Control parent)
		{
			// Yields each control before its descendants, in the order of each Controls
			// collection. The simple pane test relies on that order to index its boxes.
			foreach (Control c in parent.Controls)
			{
				yield return c;
				foreach (Control child in AllControls(c))
					yield return child;
			}
		}

		static XmlReader Xml(string text)
		{
			var reader = XmlReader.Create(new StringReader(text));
			// MoveToContent skips the declaration and whitespace, so ReadXml starts on the root
			// element.
			reader.MoveToContent();
			return reader;
		}

		static ComparisonValueExpression Value(object rhs, EntitySearchOperator op)
		{
			return new ComparisonValueExpression(rhs, op);
		}

		static string Validate(IEntitySearchLogic logic)
		{
			string message;
			return logic.Validate(out message) ? null : message;
		}

		[Test]
		public void SimplePaneKeepsItsBoxesAndTheSearchLogicInStep()
		{
			using (var pane = new SimplePane())
			{
				// anywhere, entity name, entity type, property name, property value
				var boxes = AllControls(pane).OfType<TextBox>().ToList();

				// A saved setup is loaded as LoadSetup does it.
				pane.SearchLogic.ReadXml(Xml("<SimpleSearchLogic><SearchAnywhere>True</SearchAnywhere><Anywhere>lamp</Anywhere></SimpleSearchLogic>"));
				// After ReadXml the boxes are refreshed from the logic by LogicUpdated.
				pane.LogicUpdated();
				Assert.AreEqual("lamp", boxes[0].Text);
				// With search anywhere on, the entity name box is disabled.
				Assert.IsFalse(boxes[1].Enabled);
				// Typing into the box feeds the logic directly: whitespace alone makes it fail
				// validation.
				boxes[0].Text = " ";
				Assert.AreEqual("Missing AnyWhere field", Validate(pane.SearchLogic));

				pane.Clear();
				Assert.AreEqual("", boxes[0].Text);
				boxes[1].Text = "door";
				boxes[2].Text = "Light";
				Assert.IsNull(Validate(pane.SearchLogic));
				// Name and type text are wrapped in asterisks and joined with and.
				Assert.AreEqual("Name = \"*door*\" and Type = \"*Light*\"", pane.SearchLogic.CreateSearchExpression().ToExpressionText());
			}
		}

		/// <summary>
		/// German culture writes a comma as the decimal separator, so the expected 1.5 in the
		/// comments shows the value is written independent of culture.
		/// </summary>
		[Test, SetCulture("de-DE")]
		public void QuickSearchHitsBecomeListItemsNamingTheFoundValues()
		{
			EntityData door = EntityData.CreateEntity(new ResourceID("assembly:/props/door.prim"), "FrontDoor");
			door.SetPropertyValue("m_fOpenAngle", 1.5f);
			var result = new EntitySearchResult("Quick search", "");
			// The toolbar's search anywhere, then searches for a property by name and with a value.
			foreach (var logic in new[] { new SimpleEntitySearchLogic("door"), new SimpleEntitySearchLogic("", "", "OpenAngle", ""), new SimpleEntitySearchLogic("", "", "OpenAngle", "1.5") })
			{
				// Each search gets a new store and context, so each result item carries only that
				// search's extracted values and errors.
				using (var store = new DocumentStore())
				{
					var context = new EntityDataSearchContext(door, store);
					Assert.IsTrue(logic.CreateSearchExpression().Check(context));
					result.AddItem(new EntitySearchResultItem(door.ID, door.Path, door.TypeResource, ResourceID.Empty, ResourceID.Empty, context.ExtractedValues, context.Errors));
				}
			}

			// The conversion is a private static method, reached through reflection.
			var convert = typeof(RENNOTIX.Editor.SceneSearchService.SceneSearchService).GetMethod("ConvertSearchResultToEntityListItems", BindingFlags.Static | BindingFlags.NonPublic);
			var items = ((IEnumerable<EntityListItem>)convert.Invoke(null, new object[] { result })).ToList();

			// Only the second item's entity ID is checked. All three hits are for the same door.
			Assert.AreEqual(door.ID, items[1].EntityID);
			// The anywhere search reports the name match, the name-only property search reports
			// found, and the value search reports = 1.5. TrimEnd drops trailing whitespace from
			// each comment.
			Assert.AreEqual(new[] { "(Name) = FrontDoor", "Open Angle (m_fOpenAngle) found", "Open Angle (m_fOpenAngle) = 1.5" },
				items.Select(item => item.Comments.TrimEnd()).ToArray());
		}

		[Test]
		public void ExpressionPaneReadsBackTheTextOfEveryExpressionShape()
		{
			// Together the three expressions cover or, and, not, name, type, property name and
			// property value. They also cover value-level and, or and not under a named property.
			var expressions = new IEntitySearchExpression[]
			{
				LogicalExpression.Or(ComparisonExpression.Name("*door*", EntitySearchOperator.Equals),
					LogicalExpression.Not(ComparisonExpression.Type("^Light", EntitySearchOperator.Match))),
				LogicalExpression.And(
					LogicalExpression.Or(ComparisonExpression.PropertyName("m_*", EntitySearchOperator.Equals), ComparisonExpression.PropertyValue(5, EntitySearchOperator.Greater)),
					ComparisonExpression.PropertyValue(LogicalValueExpression.And(Value(1, EntitySearchOperator.GreaterOrEqual), Value(3.5, EntitySearchOperator.Less)))),
				new ComparisonExpression("m_bOpen", EntitySearchOperator.Equals,
					LogicalValueExpression.Or(Value(true, EntitySearchOperator.Equals), LogicalValueExpression.Not(Value("no", EntitySearchOperator.NotMatch)))),
			};
			using (var pane = new ExpressionPane())
			{
				foreach (var expression in expressions)
				{
					pane.SetExpression(expression);
					Assert.IsNull(Validate(pane.SearchLogic), expression.ToExpressionText());
					Assert.AreEqual(expression.ToExpressionText(), pane.SearchLogic.CreateSearchExpression().ToExpressionText());
				}
			}
		}

		/// <summary>
		/// The expected text shows that parsing writes keywords in lower case and Name capitalised,
		/// and puts parentheses around value comparisons and nested groups. Errors give a position.
		/// </summary>
		[TestCase("Value = 1 and Name = \"x\"", null, "(Value = 1) and Name = \"x\"")]
		[TestCase("(name = \"a\" OR Value = \"b\") and not Value < -2", null, "(Name = \"a\" or (Value = \"b\")) and not (Value < -2)")]
		[TestCase("Name = door", "Quoted text expected at position 8", null)]
		[TestCase("Type > \"a\"", "Operator '>' compares numbers only, use =, !=, == or !== at position 6", null)]
		[TestCase("Name = \"a\" or", "Unexpected end of expression at position 14", null)]
		[TestCase("Name = \"a", "Missing closing quote at position 8", null)]
		public void ExpressionPaneParsesTheTypedText(string text, string error, string parsed)
		{
			using (var pane = new ExpressionPane())
			{
				// SecurityElement.Escape stops quotes and < in the typed text from breaking the
				// XML.
				pane.SearchLogic.ReadXml(Xml("<Expression>" + System.Security.SecurityElement.Escape(text) + "</Expression>"));
				Assert.AreEqual(error, Validate(pane.SearchLogic));
				if (parsed != null)
					Assert.AreEqual(parsed, pane.SearchLogic.CreateSearchExpression().ToExpressionText());
			}
		}

		[Test]
		public void AdvancedPaneEditsTheTreeOfAnExpression()
		{
			var expression = LogicalExpression.And(
				LogicalExpression.Or(ComparisonExpression.Name("*door*", EntitySearchOperator.Equals),
					LogicalExpression.Not(ComparisonExpression.Type("Light", EntitySearchOperator.NotEquals))),
				LogicalExpression.Or(new ComparisonExpression("m_fRange", EntitySearchOperator.Equals, Value(2.5, EntitySearchOperator.GreaterOrEqual)),
					LogicalExpression.Or(ComparisonExpression.PropertyName("m_.*", EntitySearchOperator.Match), ComparisonExpression.PropertyValue("5", EntitySearchOperator.Equals))));
			using (var pane = new AdvancedPane())
			{
				pane.SetExpression(expression);
				// The advanced pane is validated itself, since it implements the search logic
				// rather than exposing a SearchLogic.
				Assert.IsNull(Validate(pane));
				Assert.AreEqual(expression.ToExpressionText(), pane.CreateSearchExpression().ToExpressionText());

				pane.Clear();
				// After Clear the tree holds invalid nodes, and validation says so.
				Assert.AreEqual("Some of the nodes are invalid. They are colored red. Fix them!", Validate(pane));

				// And/or between value checks has no node of its own.
				pane.SetExpression(ComparisonExpression.PropertyValue(LogicalValueExpression.Or(Value(1, EntitySearchOperator.Equals), Value(2, EntitySearchOperator.Equals))));
				// Only a non-null message is checked, not its text.
				Assert.IsNotNull(Validate(pane));
			}
		}

		/// <summary>
		/// A search location on an include that reaches itself again (a.include includes b.include,
		/// which includes a.include) is made, with each include referenced once (the walk went on
		/// without end).
		/// </summary>
		[Test]
		public void ALocationOnIncludesThatIncludeEachOtherIsMade()
		{
			// Runs through the project domain helper, which supplies the project folder used
			// below.
			Tests.EditorModel.ProjectDomain.Run(MakeLocationOnIncludesThatIncludeEachOther);
		}

		static void MakeLocationOnIncludesThatIncludeEachOther()
		{
			string assembly = Path.Combine(Tests.EditorModel.ProjectDomain.Project, "assembly");
			foreach (var include in new[] { new[] { "a", "b" }, new[] { "b", "a" } })
				File.WriteAllText(Path.Combine(assembly, include[0] + ".include"), "<?xml version=\"1.0\"?>\n" +
					"<EntityGraphData xmlns=\"http://entityscene.example/EntitySceneVersion123.xsd\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" " +
					"xsi:schemaLocation=\"http://entityscene.example/EntitySceneVersion123.xsd EntitySceneVersion123.xsd\"><Version>127</Version><Content>" +
					"<Entity Name=\"Scene\" Type=\"$Scene\" ID=\"SCENE\" Parent=\"\"><Include>assembly:/" + include[1] + ".include</Include></Entity></Content></EntityGraphData>");
			// SearchLocation is not public, so it is found by name and created through Activator
			// with the path of a.include.
			var type = typeof(SceneSearchWindow).Assembly.GetType("RENNOTIX.Editor.SceneSearchService.SearchLocation");
			object location = null;
			// The location is made on its own thread so that a walk which never ends is caught by
			// the 20 second Join and aborted instead of hanging the run.
			var thread = new System.Threading.Thread(() => location = System.Activator.CreateInstance(type, Path.Combine(assembly, "a.include")));
			thread.Start();
			bool made = thread.Join(20000);
			if (!made)
				thread.Abort();
			Assert.IsTrue(made, "the location was not made within 20 s");
			// The referenced documents are full lower-case paths, b before a, each exactly once.
			CollectionAssert.AreEqual(new[] { "b", "a" }.Select(name => Path.Combine(assembly, name + ".include").ToLowerInvariant()),
				(IList<string>)type.GetProperty("ReferencedDocuments").GetValue(location));
		}
	}
}
