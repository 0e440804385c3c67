/*
 * Models one asset browser entry built from a ResourceID. It sorts the entry into directory,
 * resource or entity, then works out a name, logical path, parent name and full path. Every
 * constructor chains into the four-argument one. That constructor stores the extension, picks the
 * type, copies the properties and then generates the name and paths. Non-template entities take
 * their path from the LogicalEntityType property; all other entries split the ID string itself.
 * Setting LogicalPath recomputes ParentName, and the category is looked up lazily and cached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RENNOTIX.ToolsBase.WpfControls;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using JetBrains.Annotations;

namespace RENNOTIX.Apps.Editor.View.AssetBrowser.Business
{
    public class Asset
    {
        public enum AssetType
        {
            Directory,
            Resource,
            Entity
        }

        /// <summary>
        /// Shared comparer that makes the copied Properties keys case-insensitive, so "category"
        /// and "Category" find the same entry.
        /// </summary>
        public static readonly StringComparer stringComparer = StringComparer.InvariantCultureIgnoreCase;

        public static readonly string ASSEMBLY_PATH = "assembly:/";
        public static readonly string MODULES_PATH = "modules:/";

        public const StringComparison STRING_COMPARER = StringComparison.InvariantCultureIgnoreCase;
        private const string LOGICAL_ENTITY_TYPE = "LogicalEntityType";
        private const string ENTITYTEMPLATE_EXT = "entitytemplate";
        private const string TEMPLATE_EXT = "template";

        private readonly string extension = string.Empty;
        private EntityCategory category;
        private bool categorySet;
        private string fullPath = string.Empty;
        private string logicalPath;

        /// <summary>
        /// Checks run in a fixed order. A modules prefix wins first, then a template extension,
        /// then an assembly prefix with an empty extension. For example, "assembly:/textures" with
        /// "" gives Directory, while "assembly:/a/b.png" with "png" gives Resource.
        /// </summary>
        public static AssetType TypeFromID( [NotNull] ResourceID id, [NotNull] string extension )
        {
            string idString = id.ToString( );
            if ( idString.StartsWith( MODULES_PATH, STRING_COMPARER ) )
            {
                return AssetType.Entity;
            }
            if ( IsTemplateExtension( extension ) )
            {
                return AssetType.Entity;
            }
            if ( idString.StartsWith( ASSEMBLY_PATH, STRING_COMPARER ) &&
                 extension.Equals( "", STRING_COMPARER ) )
            {
                return AssetType.Directory;
            }
            return AssetType.Resource;
        }

        public static bool IsTemplateExtension( [NotNull] string extension )
        {
            return extension.Equals( ENTITYTEMPLATE_EXT, STRING_COMPARER ) || extension.Equals( TEMPLATE_EXT, STRING_COMPARER );
        }

        /// <summary>
        /// A dot only counts when it comes after the last slash. So "assembly:/x/y.png" yields
        /// "png", while "assembly:/a.b/c" yields "" because its dot sits in a directory segment.
        /// </summary>
        public static string ExtensionFromID( [NotNull] ResourceID id )
        {
            string idString = id.ToString( );
            var extIndex = idString.LastIndexOf( '.' );
            var slashIndex = idString.LastIndexOf( '/' );
            if ( extIndex > -1 && extIndex > slashIndex )
            {
                return idString.Substring( extIndex + 1 );
            }
            return "";
        }

        public Asset( ResourceID id )
            : this( id, ExtensionFromID( id ), new Dictionary<string, string>( ) )
        {
        }

        public Asset( ResourceID id, string extension )
            : this( id, extension, new Dictionary<string, string>( ) )
        {
        }

        public Asset( ResourceID id, Dictionary<string, string> properties )
            : this( id, ExtensionFromID( id ), properties )
        {
        }

        public Asset( ResourceID id, string extension, Dictionary<string, string> properties )
        {
            ID = id;
            this.extension = extension;
            Type = TypeFromID( ID, extension );
            // Copy the properties so that dependent dictionaries do not obtain unknown references.
            Properties = new Dictionary<string, string>( properties, stringComparer );
            ExternalInformationLoaded = false;

            // Starts empty, so HasChildren reports false until items are added to this list.
            Children = new List<ResourceID>( );
            // Must come last, because the generators read Type, extension and Properties, which
            // are all set above.
            GenerateNameAndLogicalPath( );
        }

        /// <summary>
        /// For special records, e.g. entitytemplates, entities, the name and logical path need to be generated
        /// based on properties rather then the ResourceID structure.
        /// </summary>
        private void GenerateNameAndLogicalPath( )
        {
            // All three enum values are covered, so every asset gets a name and path attempt.
            switch ( Type )
            {
                case AssetType.Entity:
                    GenerateNameAndLogicalPathForEntity( );
                    break;

                case AssetType.Resource:
                case AssetType.Directory:
                    GenerateNameAndLogicalPathForResource( );
                    break;
            }
        }

        /// <summary>
        /// Generates the name and logical path for generic resource file types. 
        /// </summary>
        private void GenerateNameAndLogicalPathForResource( )
        {
            string name = ID.ToString( );

            //Strip the initial directory and any question marks that point to subfiles
            name = name.Remove( 0, ASSEMBLY_PATH.Length ).Replace( "?", "" );

            string oldname = name;

            //Pop off the Logical path as the tail end seperated by the last slash

            int slash = oldname.LastIndexOf( '/' );

            // For "a/b/c.png" the last slash is at index 3, giving LogicalPath "a/b" and Name
            // "c.png". A trailing slash, as in "a/b/", leaves Name empty.
            if ( slash > -1 )
            {
                LogicalPath = oldname.Substring( 0, slash );
                //also strip off the path and the slash to get the remaining name
                name = ( LogicalPath.Length + 1 ) < name.Length ? name.Substring( LogicalPath.Length + 1 ) : "";
            }
            else
            {
                LogicalPath = ""; //Root directory
            }
            Name = name;
            SetFullPath( );
        }

        /// <summary>
        /// Generates the name and logical path for entity files, namely entities themselves and entitytemplates.
        /// </summary>
        private void GenerateNameAndLogicalPathForEntity( )
        {
            // Templates are named from their ID path like plain resources, not from
            // LogicalEntityType.
            if ( IsTemplate )
            {
                GenerateNameAndLogicalPathForResource( );
                return;
            }

            // Without the property, Name stays null, LogicalPath and ParentName stay unset, and
            // FullPath stays empty.
            if ( !Properties.ContainsKey( LOGICAL_ENTITY_TYPE ) )
            {
                return;
            }

            // I need to replace the '.' with a '/' as 'Foundations.String.Concat' becomes
            // 'Foundations/String/Concat', and resolves to a ('/Foundations/String/Concat') 
            // LogicalPath and 'Concat' as the name.
            string entityType = Properties[ LOGICAL_ENTITY_TYPE ];
            entityType = entityType.Replace( '.', '/' );

            var lastForwardSlashIndex = entityType.LastIndexOf( '/' );
            if ( lastForwardSlashIndex > -1 )
            {
                LogicalPath = entityType.Substring( 0, lastForwardSlashIndex );
                Name = entityType.Substring( lastForwardSlashIndex + 1 );
            }
            else
            {
                LogicalPath = "";
                Name = entityType;
            }

            // Appends the extension from ID.Extension rather than from the stored extension field.
            // For example, "Foundations.String.Concat" becomes "Concat." followed by that
            // extension.
            Name = Name + "." + ID.Extension;

            SetFullPath( );
        }

        public ResourceID ID { get; private set; }

        public List<ResourceID> Children { get; private set; }

        public Dictionary<string, string> Properties { get; private set; }

        public string DetailString
        {
            get
            {
                // Shows the logical entity type when one is known, otherwise the raw ID string.
                return Properties.ContainsKey( LOGICAL_ENTITY_TYPE ) ? Properties[ LOGICAL_ENTITY_TYPE ] : ID.ToString( );
            }
        }

        public AssetType Type { get; private set; }

        public string Name { get; private set; }

        public string LogicalPath
        {
            get { return logicalPath; }
            // ParentName is derived from this value, so it is refreshed on every assignment.
            private set
            {
                logicalPath = value;
                SetParentName( );
            }
        }

        public string ParentName { get; private set; }

        public string FullPath
        {
            get
            {
                return fullPath;
            }
        }

        public EntityCategory Category
        {
            get
            {
                // The flag caches the result even when it is null, so the category manager is
                // queried at most once per asset.
                if ( categorySet )
                {
                    return category;
                }
                else
                {
                    var cat = EntityCategoryManager.Instance.GetCategory( ID );

                    // Falls back to looking the category up by the name stored in the Category
                    // property when the ID lookup finds nothing.
                    if ( cat == null && Properties.ContainsKey( "Category" ) )
                    {
                        cat = EntityCategoryManager.Instance.FindCategory( Properties[ "Category" ] );
                    }

                    category = cat;
                    categorySet = true;

                    return category;
                }
            }
        }

        public bool HasChildren
        {
            get { return !Children.IsNullOrEmpty( ); }
        }

        public bool IsContainerEntry
        {
            // A '?' in the ID marks an entry inside a container; the resource name generation
            // strips this character.
            get { return ( ID.ToString( ).Contains( "?" ) ); }
        }

        public bool IsTemplate
        {
            get { return ( IsTemplateExtension( extension ) ); }
        }

        /// <summary>
        /// Set to false in the constructor and readable or writable only within this assembly.
        /// </summary>
        internal bool ExternalInformationLoaded { get; set; }

        /// <summary>
        /// Joins LogicalPath and Name with a slash only when the path is non-empty. For example,
        /// "a/b" with "c.png" gives "a/b/c.png", and a root path gives just "c.png" with no leading
        /// slash.
        /// </summary>
        private void SetFullPath( )
        {
            fullPath = string.Empty;
            if ( LogicalPath != null )
            {
                fullPath += LogicalPath;
                if ( !LogicalPath.IsEmpty( ) )
                {
                    fullPath += "/";
                }
            }

            fullPath += Name;
        }

        private void SetParentName( )
        {
            // Takes the last segment of the logical path, so "a/b" gives "b" and "a" gives an
            // empty string. The field is never null here, because the setter is only called with
            // strings.
            var lastSlashIndex = logicalPath.LastIndexOf( '/' );
            if ( lastSlashIndex > -1 )
            {
                ParentName = logicalPath.Substring( lastSlashIndex + 1 );
            }
            else
            {
                ParentName = string.Empty;
            }
        }
    }
}
