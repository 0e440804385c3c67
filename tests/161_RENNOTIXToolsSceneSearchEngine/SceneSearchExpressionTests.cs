using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using NUnit.Framework;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.SceneSearchEngine;

namespace Tests.SceneSearchEngine
{
	[TestFixture]
	public class SceneSearchExpressionTests
	{
		static EntityData Door(bool open)
		{
			// A prim type has no type definition to load.
			EntityData door = EntityData.CreateEntity(new ResourceID("assembly:/props/door.prim"), "FrontDoor");
			door.SetPropertyValue("m_bOpen", open);
			return door;
		}

		static bool Check(IEntitySearchLogic logic, EntityData data)
		{
			using (var store = new DocumentStore())
				return logic.CreateSearchExpression().Check(new EntityDataSearchContext(data, store));
		}

		[Test]
		public void AnywhereSearchMatchesAPartOfTheNameAndRecordsIt()
		{
			var logic = new SimpleEntitySearchLogic("door");
			var context = new EntityDataSearchContext(Door(true), new DocumentStore());

			Assert.IsTrue(logic.CreateSearchExpression().Check(context));
			Assert.AreEqual("FrontDoor", context.ExtractedValues.Single().Value);
			Assert.AreEqual("Name = \"*door*\" or Type = \"*door*\" or PropertyName = \"*door*\" or (Value = \"*door*\")",
				logic.CreateSearchExpression().ToExpressionText());
		}

		[Test]
		public void FieldSearchNeedsTheNamedPropertyToHoldTheValue()
		{
			var logic = new SimpleEntitySearchLogic("", "", "open", "true");
			string message;

			Assert.IsTrue(logic.Validate(out message));
			Assert.IsTrue(Check(logic, Door(true)));
			Assert.IsFalse(Check(logic, Door(false)));
			Assert.IsFalse(Check(new SimpleEntitySearchLogic("Back*", "", "", ""), Door(true)));
		}

		[Test]
		public void FieldSearchMatchesEntityDataWithoutAType()
		{
			EntityData group = EntityData.CreateEntity(null, "Group");
			group.SetPropertyValue("m_bOpen", true);

			Assert.IsTrue(Check(new SimpleEntitySearchLogic("", "", "open", "true"), group));
		}

		/// <summary>A hit in a file searched as a custom location names that file as its scene and storage.</summary>
		[Test]
		public void AHitInACustomLocationFileNamesThatFile()
		{
			Tests.EditorModel.ProjectDomain.Run(SearchACustomLocationFile);
		}

		static void SearchACustomLocationFile()
		{
			string file = Path.Combine(Tests.EditorModel.ProjectDomain.Project, "assembly", "doors.entity");
			File.WriteAllText(file, "<?xml version=\"1.0\"?>\n" +
				"<EntityGraphData xmlns=\"http://entityscene.example/EntitySceneVersion123.xsd\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" " +
				"xsi:schemaLocation=\"http://entityscene.example/EntitySceneVersion123.xsd EntitySceneVersion123.xsd\"><Version>127</Version><Content>" +
				"<Entity Name=\"Scene\" Type=\"$Scene\" ID=\"SCENE\" Parent=\"\" />" +
				"<Entity Name=\"FrontDoor\" Type=\"assembly:/props/door.prim\" ID=\"0000000000000000000000000000a001\" Parent=\"SCENE\" /></Content></EntityGraphData>");
			var operation = new SceneSearchOperation { Locations = new[] { file }, SearchLogic = new SimpleEntitySearchLogic("FrontDoor", "", "", "") };
			EntitySearchResult result;
			using (var store = new DocumentStore())
				result = SceneSearcher.Search(operation, store);

			var hit = result.Items.Single();
			Assert.AreEqual(new ResourceID("assembly:/doors.entity"), hit.StoredInResourceID);
			Assert.AreEqual(new ResourceID("assembly:/doors.entity"), hit.SceneResourceID);
		}

		[Test]
		public void ValueComparisonsFollowTheirOperator()
		{
			Assert.IsTrue(new ComparisonValueExpression("fr?nt*", EntitySearchOperator.Equals).Check("FrontDoor"));
			Assert.IsFalse(new ComparisonValueExpression("front", EntitySearchOperator.Equals).Check("FrontDoor"));
			Assert.IsTrue(new ComparisonValueExpression("^f.*r$", EntitySearchOperator.Match).Check("FrontDoor"));
			Assert.IsTrue(new ComparisonValueExpression(5, EntitySearchOperator.Greater).Check(7.5f));
			Assert.IsTrue(new ComparisonValueExpression(5, EntitySearchOperator.LessOrEqual).Check("5"));
			Assert.IsFalse(new ComparisonValueExpression(5, EntitySearchOperator.Less).Check("abc"));
			Assert.IsTrue(new ComparisonValueExpression(5, EntitySearchOperator.NotEquals).Check(6));

			var between = LogicalValueExpression.And(new ComparisonValueExpression(1, EntitySearchOperator.GreaterOrEqual),
				LogicalValueExpression.Not(new ComparisonValueExpression(3, EntitySearchOperator.Greater)));
			Assert.IsTrue(between.Check(2));
			Assert.IsFalse(between.Check(4));
		}

		[Test]
		public void ExpressionTextAddsParenthesesOnlyWherePrecedenceNeedsThem()
		{
			var a = ComparisonExpression.Name("a", EntitySearchOperator.Equals);
			var b = ComparisonExpression.Type("b", EntitySearchOperator.Equals);
			var c = ComparisonExpression.PropertyName("c", EntitySearchOperator.Equals);

			Assert.AreEqual("(Name = \"a\" or Type = \"b\") and PropertyName = \"c\"",
				LogicalExpression.And(LogicalExpression.Or(a, b), c).ToExpressionText());
			Assert.AreEqual("Name = \"a\" and Type = \"b\" and PropertyName = \"c\"",
				LogicalExpression.And(a, LogicalExpression.And(b, c)).ToExpressionText());
			Assert.AreEqual("not (Value > 2)",
				LogicalExpression.Not(ComparisonExpression.PropertyValue(new ComparisonValueExpression(2, EntitySearchOperator.Greater))).ToExpressionText());
		}

		[Test]
		public void SavedSearchesReadBackTheSameTree()
		{
			var expression = LogicalExpression.Or(ComparisonExpression.Name("*door*", EntitySearchOperator.Equals),
				LogicalExpression.Not(new ComparisonExpression("m_*", EntitySearchOperator.Equals,
					LogicalValueExpression.Or(new ComparisonValueExpression(3, EntitySearchOperator.Less), new ComparisonValueExpression(true, EntitySearchOperator.Equals)))));

			var text = new StringBuilder();
			using (var writer = XmlWriter.Create(text, new XmlWriterSettings { Indent = true }))
				EntitySearchExpressionHelper.WriteExpressionXml(writer, expression);
			IEntitySearchExpression read;
			using (var reader = XmlReader.Create(new StringReader(text.ToString())))
				read = EntitySearchExpressionHelper.ReadExpressionXml(reader);

			Assert.AreEqual(expression.ToExpressionText(), read.ToExpressionText());
			var value = (LogicalValueExpression)((ComparisonExpression)((LogicalExpression)((LogicalExpression)read).RHS).RHS).ValueExpression;
			Assert.AreEqual(3, ((ComparisonValueExpression)value.LHS).RHS);
			Assert.AreEqual(true, ((ComparisonValueExpression)value.RHS).RHS);
		}
	}
}
