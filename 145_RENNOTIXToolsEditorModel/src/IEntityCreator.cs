using System.Collections.Generic;
using System.Windows.Forms;

namespace RENNOTIX.Tools.Editor.Model
{
	/// <summary>
	/// Provides methods for creating entities from some data.
	/// </summary>
	public interface IEntityCreator
	{
		/// <summary>
		/// Adds entities using the specified IEntityCreator specialization to the specified parent using the provided
		/// data.
		/// </summary>
		/// <param name="parent">Parent to which new entities should be added.</param>
		/// <param name="data">Data from which the entities may be created.</param>
		/// <param name="exposeInGraph">If the entities are to be of the scene graph (otherwise they will come from templates.</param>
		/// <returns>The created entities (which are already added to the parent).</returns>
		/// <remarks>
		/// <para>
		/// There are several implementations of IEntityCreator for different forms of creation (e.g., from a template
		/// file name, from standard entity file, from a selection string, etc.) The EntityCreator operations of
		/// Scene.AddEntity call these methods to make the entity to be added to the scene. This could be local (e.g.,
		/// creating the proxy, setting properties, and initializing the storage manager), but might just as well be
		/// actually requesting the run-time to generate the entity.
		/// </para>
		/// </remarks>
		IEnumerable<Entity> AddEntities(IDataObject data, Entity parent, bool exposeInGraph);
	}

}
