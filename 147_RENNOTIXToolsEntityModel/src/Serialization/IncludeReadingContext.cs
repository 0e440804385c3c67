using System.Linq;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.EntityModel.Serialization
{
	/// <summary>
	/// A context for reading an include entity file.
	/// </summary>
	public class IncludeReadingContext : ReadingContext
	{
		#region Constructors

		public IncludeReadingContext ()
			: this (new ReadingContextBehavior())
		{
		}

		public IncludeReadingContext (ReadingContextBehavior behavior_)
			: base (behavior_)
		{
		}

		#endregion

		#region Public methods

        public override void SetData (ResourceID resource, EntityData entityData)
        {
			base.SetData (resource, entityData);

			// Data set directly has no insertion restriction, so an empty ID is stored.
			InsertedIntoReference = new ResourceID ();
			UpdateIncludeRoot ();
		}

		public override void Read (ToFromXML.EntityDataXMLReader reader)
		{
			base.Read (reader);

			// Read after the base content so that the single-root check below sees the parsed
			// entities.
			InsertedIntoReference = reader.ReadInsertedIntoReference();
			UpdateIncludeRoot ();
		}

		#endregion

		#region Private methods

		private void UpdateIncludeRoot ()
		{
			// Find the single entity without an entityParent.
			IncludeRoot = UnresolvedEntities.Single ();
		}

		#endregion

		#region Properties

		/// <summary>
		/// Entity in the parent hierarchy that was included.
		/// </summary>
		public ResourceID InsertedIntoReference
		{
			get;
			private set;
		}

		/// <summary>
		/// The root entity in this context. Matches Inserted field after resolution.
		/// </summary>
		public EntityData IncludeRoot
		{
			get;
			private set;
		}

		#endregion
	}
}
