/*
 * Holds one entity's ID, path, resource IDs, comments, errors and a caller-supplied tag as a flat
 * record for an entity list. An item is built either from explicit values or from an editor model
 * entity. Clone passes every current value to the value constructor, so Tag still refers to the
 * same object.
 */
using System;
using System.IO;

using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.Editor.Model;

namespace RENNOTIX.Editor.EntityListModel
{
	public sealed class EntityListItem
	{
		public RENNOTIX.Tools.G2Utility.EntityID   EntityID            { get; private set; }
		public string     EntityPath          { get; set; }
		
		public string     EntityName          { 
			get
			{
				// With no separator, the whole path is the name; otherwise only the text after the
				// last separator is, so a path ending in the separator yields an empty name.
				int index = this.EntityPath.LastIndexOf( EntityData.EntityPathSeparator );
				if ( index < 0 )
					return this.EntityPath;
				return this.EntityPath.Substring(index+1);
			}
		}
		
		public RENNOTIX.Tools.G2Utility.ResourceID TypeResourceID    { get; set; }
		public RENNOTIX.Tools.G2Utility.ResourceID SceneResourceID   { get; set; }
		public RENNOTIX.Tools.G2Utility.ResourceID StoredInResourceID{ get; set; }
		public string     Comments            { get; set; }
		public string     Errors              { get; set; }
		public object     Tag                 { get; set; }

		/// <summary>
		/// A null or empty Errors string both count as no errors.
		/// </summary>
		public bool       HasErrors { get { return !String.IsNullOrEmpty( this.Errors ); } }
	

		public EntityListItem( RENNOTIX.Tools.G2Utility.EntityID id, string path, RENNOTIX.Tools.G2Utility.ResourceID typeResID, RENNOTIX.Tools.G2Utility.ResourceID sceneResID, RENNOTIX.Tools.G2Utility.ResourceID storedInResID, string comments, string errors, object tag )
		{
			this.EntityID            = id;
			this.EntityPath          = path;
			this.TypeResourceID      = typeResID;
			this.SceneResourceID     = sceneResID;
			this.StoredInResourceID  = storedInResID;
			this.Comments            = comments;
			this.Errors              = errors;
			this.Tag                 = tag;
		}
		
		public EntityListItem Clone()
		{
			return new EntityListItem( this.EntityID, this.EntityPath, this.TypeResourceID, this.SceneResourceID, this.StoredInResourceID, this.Comments, this.Errors, this.Tag );
		}

		public EntityListItem( RENNOTIX.Tools.Editor.Model.Entity entity )
		{
			this.EntityID            = entity.ID;
			this.EntityPath          = entity.Path;
			this.TypeResourceID      = entity.TypeResource;
			// The entity's scene is cast to Entity to read the resource it is stored in; a scene
			// of any other type makes the cast throw.
			this.SceneResourceID     = ((RENNOTIX.Tools.Editor.Model.Entity)entity.Scene).StoredInResource;
			this.StoredInResourceID  = entity.StoredInResource;
			// New items start with empty comments and errors, so HasErrors is false, and with no
			// tag.
			this.Comments            = "";
			this.Errors              = "";
			this.Tag                 = null;
		}
	}
}
