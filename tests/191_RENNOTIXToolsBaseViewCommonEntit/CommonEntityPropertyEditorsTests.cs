/*
 * Tests for the common entity property editors. AttributesParser turns attribute text into an
 * ordered multimap. The registrar maps each special wrapper property name to a factory singleton.
 * The unexpose constraints guard exposed properties and aliases on a composite.
 * ReferenceCollection is built and driven through reflection by type and method name. Both
 * fixtures open a fresh command context and set the static ConstraintResult.DisableSoftConstraints
 * flag, then reset both afterwards, because that flag would otherwise leak into later tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using NUnit.Framework;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;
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
			// A bare name gets "True". A number or hex value in parentheses is kept as text. A
			// quoted value loses its quotes but keeps its space. Empty parentheses give null, not
			// "". A leading + or - stays part of the name. The pairs keep their input order.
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

		/// <summary>
		/// The four cases are an unquoted word as a value, a stray closing parenthesis, an unclosed
		/// one, and the name = value form.
		/// </summary>
		[TestCase("Name(word)")]
		[TestCase("Name(1) )")]
		[TestCase("Name(1")]
		[TestCase("Name = 1")]
		public void MalformedAttributeTextIsRejected(string text)
		{
			// Is.InstanceOf also accepts any type derived from ParseException.
			Assert.Throws(Is.InstanceOf<AttributesParser.ParseException>(), () => new AttributesParser(text).Parse());
		}

		[Test]
		public void SpecialRowsGetTheirEditorsByName()
		{
			// The assertions below read the same DefaultFactoryManager singleton that this call
			// fills.
			CommonEntityPropertyEditorsRegistrar.RegisterCommonEntityPropertyEditors();
			DefaultFactoryManager factories = Singleton<DefaultFactoryManager>.Instance;

			Assert.AreSame(Singleton<NamePropertyEditorFactory>.Instance, factories.GetFactoryBySpecialPropertyName(EntityNamePropertyWrapper.SpecialWrapperPropertyName));
			Assert.AreSame(Singleton<TypePropertyEditorFactory>.Instance, factories.GetFactoryBySpecialPropertyName(EntityTypePropertyWrapper.SpecialWrapperPropertyName));
			// File rows share the very same TypePropertyEditorFactory instance as type rows.
			Assert.AreSame(Singleton<TypePropertyEditorFactory>.Instance, factories.GetFactoryBySpecialPropertyName(EntityFilePropertyWrapper.SpecialWrapperPropertyName));
			Assert.AreSame(Singleton<AspectsPropertyEditorFactory>.Instance, factories.GetFactoryBySpecialPropertyName(EntityAspectsPropertyWrapper.SpecialWrapperPropertyName));
			Assert.AreSame(Singleton<AttributesPropertyEditorFactory>.Instance, factories.GetFactoryBySpecialPropertyName(EntityAttributesPropertyWrapper.SpecialWrapperPropertyName));
		}

		[Test]
		public void UnexposeNeedsAnExposedPropertyBelowTheSceneAndAnotherAlias()
		{
			// These scenes have no bricks, so the soft "not in active brick" check is off.
			CommandManager.SetCommandContext(new CommandContext());
			// The flag is static, so the finally block must clear it even when an assertion fails.
			ConstraintResult.DisableSoftConstraints = true;
			try
			{
				Scene scene = Scene.CreateScene();
				Entity composite = SceneModelTests.AddLamp(scene, "Composite");
				Entity first = AddDoor(composite, "First");
				Entity second = AddDoor(composite, "Second");
				// Only first's m_fSpeed is exposed on composite, under the alias "Speed"; second's
				// stays unexposed for now.
				CoreEntityCommands.ExposePropertyOrAddAliasToParent(first, "m_fSpeed", "Speed", "Speed", "");

				// Allowed for first, refused for second with the error text, and refused for
				// composite itself, whose parent is the scene.
				Assert.IsTrue(PropertyEditorConstraints.CheckUnexposePropertyConstraint(first, "m_fSpeed").IsAllowed);
				var notExposed = PropertyEditorConstraints.CheckUnexposePropertyConstraint(second, "m_fSpeed");
				Assert.IsFalse(notExposed.IsAllowed);
				StringAssert.Contains("is not exposed on the parent entity", notExposed.ErrorText);
				Assert.IsFalse(PropertyEditorConstraints.CheckUnexposePropertyConstraint(composite, "m_fSpeed").IsAllowed);

				var firstSpeed = new PropertyReference(first.ID, "m_fSpeed");
				// While first is the only reference behind "Speed", it can't be removed; an alias
				// that doesn't exist is refused as well.
				Assert.IsFalse(PropertyEditorConstraints.CheckUnexposedChildPropertyConstraint(composite, "Speed", firstSpeed).IsAllowed);
				Assert.IsFalse(PropertyEditorConstraints.CheckUnexposedChildPropertyConstraint(composite, "Missing", firstSpeed).IsAllowed);
				CoreEntityCommands.ExposePropertyOrAddAliasToParent(second, "m_fSpeed", "Speed", "Speed", "");
				// Once second is also behind "Speed", removing first's reference is allowed,
				// because the alias keeps another reference.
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

namespace Tests.ResourceLoading.CommonEntityPropertyEditors
{
	// The reference list's type info loads through the resource database (LoopbackResourceServer).
	[TestFixture, Timeout(60000)]
	public class ReferenceListTests
	{
		/// <summary>
		/// Start registers this ID, so the type of m_aRefs resolves to a builtin
		/// TArray&lt;ZEntityRef&gt;.
		/// </summary>
		static readonly ResourceID EntityRefArrayType = new ResourceID("[modules:/test.moduleinfo?ZEntityRefArray.class].pc_typeinfo");

		[OneTimeSetUp]
		public void Start()
		{
			// OneTimeSetUp runs once per fixture, so the type stays registered for every test in
			// it.
			Tests.ResourceLoading.Repository.RepositoryEditor.AddType(EntityRefArrayType, new BuiltinType("TArray<ZEntityRef>", "TArray<ZEntityRef>"));
		}

		[SetUp]
		public void SetUp()
		{
			// These scenes have no bricks, so the soft "not in active brick" check is off.
			CommandManager.SetCommandContext(new CommandContext());
			ConstraintResult.DisableSoftConstraints = true;
		}

		[TearDown]
		public void TearDown()
		{
			ConstraintResult.DisableSoftConstraints = false;
			CommandManager.DestroyCommandContext();
		}

		[Test]
		public void ASecondResetAfterAnAddRestoresTheFirstReferences()
		{
			Scene scene = Scene.CreateScene();
			Entity first = SceneModelTests.AddLamp(scene, "First");
			Entity second = SceneModelTests.AddLamp(scene, "Second");
			Entity holder = AddHolder(scene, first);
			object references = NewReferenceCollection(scene, holder);

			// The sequence is reset, add, reset; the list must come back to [first], not to
			// whatever the first reset left.
			Call(references, "ResetReferences");
			Call(references, "AddReference", second.Ref);
			Call(references, "ResetReferences");

			CollectionAssert.AreEqual(new[] { first.Ref }, (List<EntityReference>)holder.GetPropertyValue("m_aRefs"));
		}

		[Test]
		public void ResetAfterAnAddToAnAddedEntityListRestoresItsFirstReferences()
		{
			Scene scene = Scene.CreateScene();
			Entity first = SceneModelTests.AddLamp(scene, "First");
			Entity second = SceneModelTests.AddLamp(scene, "Second");
			Entity holder = AddHolder(scene, first);
			// An empty map means no saved copy yet; AddTargetEntityCollection supplies holder's
			// original [first] for the reset to restore.
			object references = NewReferenceCollection(scene, holder, new Dictionary<Entity, List<EntityReference>>());

			Call(references, "AddTargetEntityCollection", holder, new List<EntityReference> { first.Ref });
			Call(references, "AddReference", second.Ref);
			Call(references, "ResetReferences");

			CollectionAssert.AreEqual(new[] { first.Ref }, (List<EntityReference>)holder.GetPropertyValue("m_aRefs"));
		}

		[Test]
		public void RemoveDuplicatesKeepsTheFirstOccurrencesInOrder()
		{
			Scene scene = Scene.CreateScene();
			Entity first = SceneModelTests.AddLamp(scene, "First");
			Entity second = SceneModelTests.AddLamp(scene, "Second");
			Entity holder = AddHolder(scene, first);
			// [first, second, first] must become [first, second].
			holder.EntityData.SetPropertyValue("m_aRefs", new List<EntityReference> { first.Ref, second.Ref, first.Ref });

			Call(NewReferenceCollection(scene, holder), "RemoveDuplicates");

			CollectionAssert.AreEqual(new[] { first.Ref, second.Ref }, (List<EntityReference>)holder.GetPropertyValue("m_aRefs"));
		}

		/// <summary>
		/// Builds a ZHolder type whose only property is m_aRefs, typed by EntityRefArrayType, and
		/// seeds that list with one reference to referenced.
		/// </summary>
		static Entity AddHolder(Entity parent, Entity referenced)
		{
			var type = new EntityType("ZHolder");
			type.PropertyInfos.Add(new PropertyInfo("m_aRefs", EntityRefArrayType, new Dictionary<string, string>()));
			Entity holder = Entity.CreateEntity(new ResourceID("[modules:/test.moduleinfo?ZHolder.class].entitytype"), type, "Holder");
			parent.AddChild(holder);
			holder.EntityData.SetPropertyValue("m_aRefs", new List<EntityReference> { referenced.Ref });
			return holder;
		}

		// The reference view's list model as its Edit builds it for one entity: a copy of the
		// entity's list.
		static object NewReferenceCollection(Scene scene, Entity holder, Dictionary<Entity, List<EntityReference>> lists = null)
		{
			Type type = typeof(ReferenceView).Assembly.GetType("RENNOTIX.ToolsBase.View.CommonEntityPropertyEditors.ReferenceCollection");
			// The List copy constructor keeps the saved snapshot apart from the holder's live
			// list, which the calls then change.
			lists = lists ?? new Dictionary<Entity, List<EntityReference>> { { holder, new List<EntityReference>((List<EntityReference>)holder.GetPropertyValue("m_aRefs")) } };
			// Constructor arguments in order: scene, property name, the target entities, their
			// saved lists and a new ListView.
			return Activator.CreateInstance(type, scene, "m_aRefs", new[] { holder }, lists, new ListView());
		}

		static void Call(object target, string method, params object[] args)
		{
			// GetMethod picks the public overload by the runtime types of args, so a null argument
			// makes a.GetType() throw.
			target.GetType().GetMethod(method, args.Select(a => a.GetType()).ToArray()).Invoke(target, args);
		}
	}
}
