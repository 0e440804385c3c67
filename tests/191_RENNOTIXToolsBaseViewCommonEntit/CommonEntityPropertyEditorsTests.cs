using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.EntityPropertyGrid;
using RENNOTIX.ToolsBase.View.CommonEntityPropertyEditors;
using RENNOTIX.ToolsBase.View.CommonEntityPropertyEditors.Constraints;
using Tests.EditorModel;
using Tests.TypeSystem;

namespace Tests.CommonEntityPropertyEditors
{
	[TestFixture]
	public class CommonEntityPropertyEditorsTests
	{
		[Test]
		public void AttributeTextParsesFlagsValuesAndSignedNames()
		{
			MultiMap<string, string> attributes = new AttributesParser("Flag Count(12) Mask(0x1F) Label(\"a b\") Empty() +HIDDEN -Old").Parse();

			CollectionAssert.AreEqual(new[]
			{
				new KeyValuePair<string, string>("Flag", "True"),
				new KeyValuePair<string, string>("Count", "12"),
				new KeyValuePair<string, string>("Mask", "0x1F"),
				new KeyValuePair<string, string>("Label", "a b"),
				new KeyValuePair<string, string>("Empty", null),
				new KeyValuePair<string, string>("+HIDDEN", "True"),
				new KeyValuePair<string, string>("-Old", "True"),
			}, attributes.ToList());
		}

		[TestCase("Name(word)")]
		[TestCase("Name(1) )")]
		[TestCase("Name(1")]
		[TestCase("Name = 1")]
		public void MalformedAttributeTextIsRejected(string text)
		{
			Assert.Throws(Is.InstanceOf<AttributesParser.ParseException>(), () => new AttributesParser(text).Parse());
		}

		[Test]
		public void SpecialRowsGetTheirEditorsByName()
		{
			CommonEntityPropertyEditorsRegistrar.RegisterCommonEntityPropertyEditors();
			DefaultFactoryManager factories = Singleton<DefaultFactoryManager>.Instance;

			Assert.AreSame(Singleton<NamePropertyEditorFactory>.Instance, factories.GetFactoryBySpecialPropertyName(EntityNamePropertyWrapper.SpecialWrapperPropertyName));
			Assert.AreSame(Singleton<TypePropertyEditorFactory>.Instance, factories.GetFactoryBySpecialPropertyName(EntityTypePropertyWrapper.SpecialWrapperPropertyName));
			Assert.AreSame(Singleton<TypePropertyEditorFactory>.Instance, factories.GetFactoryBySpecialPropertyName(EntityFilePropertyWrapper.SpecialWrapperPropertyName));
			Assert.AreSame(Singleton<AspectsPropertyEditorFactory>.Instance, factories.GetFactoryBySpecialPropertyName(EntityAspectsPropertyWrapper.SpecialWrapperPropertyName));
			Assert.AreSame(Singleton<AttributesPropertyEditorFactory>.Instance, factories.GetFactoryBySpecialPropertyName(EntityAttributesPropertyWrapper.SpecialWrapperPropertyName));
		}

		[Test]
		public void UnexposeNeedsAnExposedPropertyBelowTheSceneAndAnotherAlias()
		{
			// These scenes have no bricks, so the soft "not in active brick" check is off.
			CommandManager.SetCommandContext(new CommandContext());
			ConstraintResult.DisableSoftConstraints = true;
			try
			{
				Scene scene = Scene.CreateScene();
				Entity composite = SceneModelTests.AddLamp(scene, "Composite");
				Entity first = AddDoor(composite, "First");
				Entity second = AddDoor(composite, "Second");
				CoreEntityCommands.ExposePropertyOrAddAliasToParent(first, "m_fSpeed", "Speed", "Speed", "");

				Assert.IsTrue(PropertyEditorConstraints.CheckUnexposePropertyConstraint(first, "m_fSpeed").IsAllowed);
				var notExposed = PropertyEditorConstraints.CheckUnexposePropertyConstraint(second, "m_fSpeed");
				Assert.IsFalse(notExposed.IsAllowed);
				StringAssert.Contains("is not exposed on the parent entity", notExposed.ErrorText);
				Assert.IsFalse(PropertyEditorConstraints.CheckUnexposePropertyConstraint(composite, "m_fSpeed").IsAllowed);

				var firstSpeed = new PropertyReference(first.ID, "m_fSpeed");
				Assert.IsFalse(PropertyEditorConstraints.CheckUnexposedChildPropertyConstraint(composite, "Speed", firstSpeed).IsAllowed);
				Assert.IsFalse(PropertyEditorConstraints.CheckUnexposedChildPropertyConstraint(composite, "Missing", firstSpeed).IsAllowed);
				CoreEntityCommands.ExposePropertyOrAddAliasToParent(second, "m_fSpeed", "Speed", "Speed", "");
				Assert.IsTrue(PropertyEditorConstraints.CheckUnexposedChildPropertyConstraint(composite, "Speed", firstSpeed).IsAllowed);
			}
			finally
			{
				ConstraintResult.DisableSoftConstraints = false;
				CommandManager.DestroyCommandContext();
			}
		}

		static Entity AddDoor(Entity parent, string name)
		{
			Entity door = Entity.CreateEntity(new ResourceID("[modules:/test.moduleinfo?ZDoorEntity.class].entitytype"), TypeSystemTests.MakeType(), name);
			parent.AddChild(door);
			return door;
		}
	}
}
