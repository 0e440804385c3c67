using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.EntityModel.Serialization
{
	/// <summary>
	/// This class defines editor specific operations. It is stateless.
	/// </summary>
	public class ReadingContextBehavior
	{
		#region Methods

		/// <summary>
		/// Returns the physical file of a non-physical resource ID. Presumably so that it exists on disk.
		/// </summary>
		public virtual ResourceID PhysicalResource(ResourceID resource)
		{
			// By default the logical and physical resource are the same.
			return resource;
		}

        public virtual void SetResource(ResourceID resource)
        {
        }

		/// <summary>
		/// Creates a new include context and initializes it from the resource.
		/// </summary>
		/// <exception cref="System.Runtime.Serialization.SerializationException">Resource could not be loaded</exception>
		public virtual IncludeReadingContext ReadInclude(ResourceID resource)
		{
			IncludeReadingContext context = CreateIncludeContext(resource);
			EntityModelSerialization.ReadResource(resource, context);
			// Registered on the owning context only after a successful read, so a failed load
			// leaves Owner.Includes unchanged.
			Owner.Includes.Add(context);
			return context;
		}

		/// <summary>
		/// Creates a new brick context and initializes it from the resource.
		/// </summary>
		/// <exception cref="System.Runtime.Serialization.SerializationException">Resource could not be loaded</exception>
		public virtual BrickReadingContext ReadBrick(ResourceID resource)
		{
			// Only brick-capable owners may read bricks; the cast below relies on this.
			G2Debug.Assert(Owner is BrickReadingContext);
			BrickReadingContext context = CreateBrickContext(resource);
			// Bricks are read with their includes but not their own bricks; the caller queues
			// those.
			EntityModelSerialization.ReadWithIncludes(resource, context);
			((BrickReadingContext) Owner).LoadedBricks.Add (context);
			return context;
		}

		/// <summary>
		/// Sub classes should override this method to create the correct type of include context.
		/// </summary>
		protected virtual IncludeReadingContext CreateIncludeContext(ResourceID resource)
		{
			// Each child context gets a fresh behavior rather than sharing this one.
			return new IncludeReadingContext (CreateBehavior ());
		}

		/// <summary>
		/// Sub classes should override this method to create the correct type of brick context.
		/// </summary>
		protected virtual BrickReadingContext CreateBrickContext(ResourceID resource)
		{
			return new BrickReadingContext (CreateBehavior ());
		}

		private ReadingContextBehavior CreateBehavior()
		{
			return new ReadingContextBehavior (); 
		}

		#endregion

		#region Properties

		/// <summary>
		/// The owner of this behaviour. The behavior may ask owner to read include contexts. Defaults to <c>null</c>.
		/// </summary>
		public ReadingContext Owner
		{
			// Owner must be set before ReadInclude or ReadBrick is called, since both use it.
			protected get;
			set;
		}

		#endregion
	}
}
