/*
 * Holds one row of a supported-types list: the type name, the two exposure flags, the supporting
 * entity reference, the implementing entity type ID, and a validity flag with error text. From
 * these it derives the text, tooltip and colour for each column. Entity lookups go through the
 * current workspace document's scene on every call, so the text reflects the scene at that moment.
 * The implementing entity type is loaded through EntityTypeManager each time it is needed.
 */
using System.Drawing;
using System.Linq;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Workspace;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;

namespace RENNOTIX.Apps.Editor.View.SupportedTypes
{
	/// <summary>
	/// Defines the model used by the SupportedTypesView.
	/// </summary>
	internal class SupportedTypeDescription
	{
		private string typeName;
		private bool isExposedFromChild;
		private bool isExposedOnParent;
		private EntityReference supportedByEntityRef;
		private ResourceID implementedByEntityTypeID;
		/// <summary>
		/// Rows start valid with empty error text, so the type column shows only the name until an
		/// error is set.
		/// </summary>
		private bool isValid = true;
		private string errorMessage = "";

		/// <summary>
		/// Checks run in order, so an invalid row is red even when exposed, and a row exposed both
		/// ways is violet rather than green or blue.
		/// </summary>
		public Color GetColor()
		{
			if (!IsValid)
			{
				return Color.Red;
			}

			if (IsExposedFromChild && IsExposedOnParent)
			{
				return Color.DarkViolet;
			}

			if (IsExposedFromChild)
			{
				return Color.Green;
			}

			if (IsExposedOnParent)
			{
				return Color.MediumBlue;
			}

			return SystemColors.WindowText;
		}

		public string GetTypeColumnText()
		{
			string column = TypeName;

			// With type "IFoo" and error "Missing", the column reads "IFoo (Missing)".
			if (!string.IsNullOrEmpty(ErrorMessage))
			{
				column += string.Format(" ({0})", ErrorMessage);
			}

			return column;
		}

		public string GetExposedOnParentColumnText()
		{
			if (!IsExposedOnParent) return "";
			return "Exposed";
		}

		public string GetEntityColumnText(Entity thisEntity)
		{
			// The reference is looked up in the current scene, and the result is compared with the
			// caller's entity to pick the label.
			var supportedByEntity = Scene.FindEntity(SupportedByEntityRef);

			if (supportedByEntity == null)
				return "[Not in Scene]";

			if (supportedByEntity != thisEntity)
				return supportedByEntity.Name;

			return "[This]";
		}

		public string GetImplementedByColumnText()
		{
			// The entity type is looked up twice here, once for the test and once for the name.
			if (GetImplementedByEntityType() == null) return "";
			return GetImplementedByEntityType().GetShortDisplayName();
		}

		public string GetToolTip(SupportedTypesColumn column)
		{
			switch (column)
			{
				case SupportedTypesColumn.TypeName:
					return GetTypeColumnText();

				case SupportedTypesColumn.ExposedOnParent:
					return GetExposedOnParentColumnText();

				case SupportedTypesColumn.Entity:
					// The entity tooltip gives the full path, or the raw reference text when the
					// entity is not in the scene.
					var reference = SupportedByEntityRef;
					var entity = Scene.FindEntity(reference);
					if (entity == null) return reference.ToString();
					return entity.Path;

				case SupportedTypesColumn.ImplementedBy:
					if (GetImplementedByEntityType() == null) return "";
					return GetImplementedByEntityType().GetLongDisplayName();

				// Columns not listed hit a debug failure, and the method returns null.
				default:
					G2Debug.Fail(string.Format("Unknown column '{0}'", column));
					return null;
			}
		}

		public override string ToString()
		{
			// Prints the raw field values for diagnostics, not display text.
			return string.Format("TypeName: {0}, IsExposedFromChild: {1}, IsExposedOnParent: {2}, SupportedByEntityRef: {3}, ImplementedByEntityTypeID: {4}, IsValid: {5}, ErrorMessage: {6}",
				typeName, isExposedFromChild, isExposedOnParent, supportedByEntityRef, implementedByEntityTypeID, isValid, errorMessage);
		}

		public string TypeName
		{
			get { return typeName; }
			set { typeName = value; }
		}

		public bool IsExposedFromChild
		{
			get { return isExposedFromChild; }
			set { isExposedFromChild = value; }
		}

		public bool IsExposedOnParent
		{
			get { return isExposedOnParent; }
			set { isExposedOnParent = value; }
		}

		public EntityReference SupportedByEntityRef
		{
			get { return supportedByEntityRef; }
			set { supportedByEntityRef = value; }
		}

		public ResourceID ImplementedByEntityTypeID
		{
			get { return implementedByEntityTypeID; }
			set { implementedByEntityTypeID = value; }
		}

		public bool IsValid
		{
			get { return isValid; }
			set { isValid = value; }
		}

		public string ErrorMessage
		{
			get { return errorMessage; }
			set { errorMessage = value; }
		}

		private EntityType GetImplementedByEntityType()
		{
			// An empty ID yields null, which leaves the implemented-by column and tooltip blank.
			if (ImplementedByEntityTypeID.IsEmpty) return null;
			return LoadEntityType(ImplementedByEntityTypeID);
		}

		private static EntityType LoadEntityType(ResourceID entityTypeID)
		{
			// The single ID is wrapped in a set for the batch load, and the first value returned
			// is taken.
			return Singleton<EntityTypeManager>.Instance.LoadEntityTypes(new Set<ResourceID>(new[] { entityTypeID })).Values.First();
		}

		private static Scene Scene
		{
			// Read on every access, so a change of current document is picked up without caching.
			get { return DisposableSingleton<Workspace>.Instance.CurrentDocument.SceneEntity; }
		}
	}
}
