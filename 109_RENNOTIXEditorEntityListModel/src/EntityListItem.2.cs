/*
 * A plain data holder for one entity-list row. It carries two resource IDs, display strings, two
 * GUIDs and a hidden flag, each as a read-write property with no checks. EntityListUtil groups and
 * filters items by these values.
 */
using System;
using System.ComponentModel;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using Model = RENNOTIX.Tools.Editor.Model;

namespace RENNOTIX.Editor.EntityListModel
{
	/// <summary>
	/// An item that can be inserted into the entity list.
	/// </summary>
	public class EntityListItem
	{
		#region Private Variables

		private string _title;
		private string _name;
		private string _entityType;
		private string _typePath;
		private Guid _objectID;
		private Guid _entityID;
		/// <summary>
		/// Set explicitly to false, so every new item starts with Hidden false.
		/// </summary>
		private bool _hidden = false;

		#endregion

		#region Public Propeties

		/// <summary>
		/// EntityListUtil filters and groups items by this ID, matching it against a document's
		/// main resource.
		/// </summary>
		public ResourceID SceneResourceID
		{
			get;
			set;
		}

		/// <summary>
		/// Read only by GetReferencedDocumentResourceIDsFromItems, which adds it alongside
		/// SceneResourceID.
		/// </summary>
		public ResourceID StoredInResourceID
		{
			get;
			set;
		}

		public string Title
		{
			get { return _title; }
			set { _title = value; }
		}

		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		public string EntityType
		{
			get { return _entityType; }
			set { _entityType = value; }
		}

		public string TypePath
		{
			get { return _typePath; }
			set { _typePath = value; }
		}

		public Guid ObjectID
		{
			get { return _objectID; }
			set { _objectID = value; }
		}

		/// <summary>
		/// GetEntitiesInDocument passes this to the scene's FindEntity; ObjectID is not read there.
		/// </summary>
		public Guid EntityID
		{
			get { return _entityID; }
			set { _entityID = value; }
		}

		public bool Hidden
		{
			get { return _hidden; }
			set { _hidden = value; }
		}
		
		#endregion
	}
}
