using System;
using System.Windows.Forms;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.SequenceEditorControl;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Editor.View.SequenceEditor
{
	/// <summary>
	/// States how to map an entity in the engine to a node in the editor model.
	/// </summary>
	internal sealed class EntityWrapperBinding
	{
		/// <summary>
		/// The type of the node that should be created.
		/// </summary>
		private Type entityWrapperType;

		/// <summary>
		/// The type ID of the entity that the node to be instantiated from this binding should be bound to.
		/// </summary>
		private ResourceID entityTypeID;

		/// <summary>
		/// Gets the type of the node the binding instantiates.
		/// </summary>
		public System.Type SequenceNodeType
		{
			get
			{
				return this.entityWrapperType;
			}
		}

		/// <summary>
		/// Gets the type of the entity the binding binds to.
		/// </summary>
		public ResourceID EntityType
		{
			get
			{
				return this.entityTypeID;
			}
		}

		/// <summary>
		/// Creates an instance of the sequence editor binding.
		/// </summary>
		/// <param name="editorWrapperType">The type of the editor model node; derived from <see cref="EntityWrapper"/>.</param>
		/// <param name="engineTypeID">The ID of the engine entity type.</param>
		public static EntityWrapperBinding Create(Type editorWrapperType, string engineTypeID)
		{
			// The wrapper type is stored as given and later read back through SequenceNodeType.
			EntityWrapperBinding newBinding = new EntityWrapperBinding();
			newBinding.entityWrapperType = editorWrapperType;
			// The engine type string is turned into a ResourceID once, when the binding is
			// created.
			newBinding.entityTypeID = new ResourceID(engineTypeID);

			return newBinding;
		}

		/// <summary>
		/// Private so instances come only from Create, which sets both fields. No member shown
		/// changes them afterwards.
		/// </summary>
		private EntityWrapperBinding()
		{
		}
	}
}
