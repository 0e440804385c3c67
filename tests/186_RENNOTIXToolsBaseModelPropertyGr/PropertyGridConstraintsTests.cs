/*
 * Checks the property-grid helpers that read G2PropertyConstraintAttribute values from a property
 * wrapper. A minimal wrapper returns only the attributes given to it. Constraint builds one with
 * an unrelated constraint first, the named one next and a second constraint of the same name set
 * to 99 last. The tests therefore show that lookups skip other names and take the first match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.ToolsBase.Model.PropertyGrid;

namespace Tests.PropertyGrid
{
	[TestFixture]
	public class PropertyGridConstraintsTests
	{
		// A property carrying the given attributes; only GetAttributes is used by the helpers.
		sealed class Wrapper : IPropertyWrapper
		{
			readonly Attribute[] attributes;
			public Wrapper(params Attribute[] attributes) { this.attributes = attributes; }
			public event ValueChangedHandler ValueChanged { add { } remove { } }
			public string Name { get { return "P"; } }
			public Type PropertyType { get { return typeof(decimal); } }
			/// <summary>
			/// The only member with behavior: it filters the stored attributes by type, keeping
			/// their order.
			/// </summary>
			public IEnumerable<T> GetAttributes<T>() where T : Attribute { return attributes.OfType<T>(); }
			public IPropertyEditorFactory PreferredFactory { get { return null; } }
			public ICollection<Entity> TargetEntities { get { return new Entity[0]; } }
			public Entity FirstTargetEntity { get { return null; } }
			public bool ReadOnly { get { return false; } }
			public bool SingleValue { get { return true; } }
			public void Set(object value) { }
			public object Get() { return null; }
			public void SetMultiple<T>(IDictionary<Entity, T> values) { }
			public object Get(Entity entity) { return null; }
		}

		static Wrapper Constraint(string name, string value)
		{
			// If lookup took the last match, the trailing 99 would win; if names were ignored, the
			// Other entry would.
			return new Wrapper(new G2PropertyConstraintAttribute("Other", "7"), new G2PropertyConstraintAttribute(name, value), new G2PropertyConstraintAttribute(name, "99"));
		}

		[Test]
		public void DecimalPlaces_KeepsZeroToTwentyElseFallsBackToTwo()
		{
			// Zero and twenty are kept; 21, -1, text that is not a number and a missing constraint
			// each fall back to two places.
			Assert.AreEqual(0, PropertyGridConstraints.GetDecimalPlacesConstraint(Constraint("DecimalPlaces", "0")));
			Assert.AreEqual(20, PropertyGridConstraints.GetDecimalPlacesConstraint(Constraint("DecimalPlaces", "20")));
			Assert.AreEqual(2, PropertyGridConstraints.GetDecimalPlacesConstraint(Constraint("DecimalPlaces", "21")));
			Assert.AreEqual(2, PropertyGridConstraints.GetDecimalPlacesConstraint(Constraint("DecimalPlaces", "-1")));
			Assert.AreEqual(2, PropertyGridConstraints.GetDecimalPlacesConstraint(Constraint("DecimalPlaces", "many")));
			Assert.AreEqual(2, PropertyGridConstraints.GetDecimalPlacesConstraint(new Wrapper()));
		}

		[Test]
		public void ConstraintLookup_TakesFirstExactNameAndFallsBackWhenMissingOrUnparsable()
		{
			string text;
			// The constraint is built under STEP_CONSTRAINT_NAME and found with the literal Step,
			// so the two are equal.
			Assert.IsTrue(Constraint(PropertyGridConstraints.STEP_CONSTRAINT_NAME, "5").TryGetParsedConstraintText("Step", out text));
			Assert.AreEqual("5", text);
			// Names compare case-sensitively: step does not find Step.
			Assert.IsFalse(Constraint("Step", "5").HasParsedConstraintText("step"));
			Assert.AreEqual(5m, PropertyGridConstraints.GetDecimalConstraint(Constraint("Step", "5"), "Step", 1m));
			// An unparsable value gives the default of 1, just as a missing constraint does.
			Assert.AreEqual(1m, PropertyGridConstraints.GetDecimalConstraint(Constraint("Step", "x"), "Step", 1m));
			Assert.AreEqual(1m, PropertyGridConstraints.GetDecimalConstraint(new Wrapper(), "Step", 1m));
		}

		[Test]
		public void ResourceType_IsParsedWhenPresentElseEmpty()
		{
			Assert.IsTrue(PropertyGridConstraints.GetResourceIDTypeConstraints(new Wrapper()).IsEmpty);
			// The value is a comma-separated list of allowed source types; animlib is in it and
			// texture is not.
			var constraints = PropertyGridConstraints.GetResourceIDTypeConstraints(Constraint("ResourceType", "animlib,animfileres"));
			Assert.IsFalse(constraints.IsEmpty);
			Assert.IsTrue(constraints.IsSourceAllowed("animlib"));
			Assert.IsFalse(constraints.IsSourceAllowed("texture"));
		}
	}
}
