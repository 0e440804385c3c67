namespace RENNOTIX.Editor.View.SequenceEditor
{
    using System;
    using System.Collections.Generic;

    using RENNOTIX.Tools.G2Utility;

    /// <summary>
    ///   Maps value source types onto track widget types and helps figure what we need to know when
    ///   we add these types of values into the sequence.
    /// </summary>
    ///
    internal sealed class ValueSourceWrapperBinding
    {
        #region Non-public properties

        /// <summary>
        ///   Gets or sets the internal ID of the mapping. Gen1 value source wrapper used
        ///   the name of the type as its internal ID, we'll keep this convention even though
        ///   the new mapping here doesn't have type refs at all
        /// </summary>
        ///
        private string id;

        /// <summary>
        ///   Gets or sets the name of the wrapper to be shown in the user interface
        /// </summary>
        ///
        private string name;

        /// <summary>
        ///   Gets or sets the type of the value source. If this is
        ///   null, the mapping doesn't represent a real value source type but something
        ///   ctype dependent, like a track group. This is mostly useful for file format compatibility
        ///   when deserializing
        /// </summary>
        ///
        private Type trackItemType;

        /// <summary>
        ///   Gets or sets the entity type of the item to create
        /// </summary>
        ///
        private ResourceID itemEntityTypeID;

        /// <summary>
        ///   Gets or sets the length of an instantiated value source in seconds
        /// </summary>
        ///
        private double defaultLength = 5.0;

        /// <summary>
        ///   Gets the list of view property types supported by the
        ///   value source (can be empty or null, if this is e.g. a track
        ///   group or a track set wrapper)
        /// </summary>
        ///
        private readonly List<string> supportedPropertyTypes = new List<string>();

        /// <summary>
        ///   Which track types (motion, transform etc.) can this wrapper
        ///   be inserted on
        /// </summary>
        ///
        private readonly List<Type> supportedTrackTypes = new List<Type>();

        #endregion

        #region Constructor

        /// <summary>
        ///   Initializes a new instance of the <see cref="ValueSourceWrapperBinding"/> class.
        /// </summary>
        ///
        private ValueSourceWrapperBinding()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        ///   Gets the name of the wrapper to be shown in the user interface
        /// </summary>
        ///
        public string Name
        {
            get { return name; }
        }

        /// <summary>
        ///   Gets the internal ID of the mapping. Gen1 value source wrapper used
        ///   the name of the type as its internal ID, we'll keep this convention even though
        ///   the new mapping here doesn't have type refs at all
        /// </summary>
        ///
        public string ID
        {
            get { return id; }
        }

        /// <summary>
        ///   Is the given resource type supported by the combination of the active track and this
        ///   value source wrapper
        /// </summary>
        ///
        /// <param name="typeID">
        ///   Resource ID to check
        /// </param>
        ///
        /// <returns>
        ///   true if the type is supported.
        /// </returns>
        ///
        /// <remarks>
        ///   The resource ID is lower-cased before the lookup
        /// </remarks>
        ///
        public bool IsPropertyTypeSupported( ResourceID typeID )
        {
            // Create lower-cases the stored types, so entries added through it match regardless
            // of their original case.
            string typeIDString = typeID.ToString().ToLowerInvariant();
            return supportedPropertyTypes.Contains( typeIDString );
        }

        /// <summary>
        ///   Gets the list of strings representing supported resource types
        ///   for the given wrapper (includes both type names <i>and</i> class names)
        /// </summary>
        ///
        public List<string> SupportedPropertyTypes
        {
            // The live list is returned, not a copy, so callers that change it change what
            // IsPropertyTypeSupported accepts.
            get { return supportedPropertyTypes; }
        }

        /// <summary>
        ///   Gets or sets if this value source wrapper can be created by the user via the "create box" dialog.
        /// </summary>
        ///
        public bool AllowUserCreation { get; set; }

        /// <summary>
        ///   Checks whether this item can be placed on the given track type.
        /// </summary>
        ///
        /// <param name="type">
        ///   Track type to check.
        /// </param>
        ///
        /// <returns>
        ///   true if the item is supported
        /// </returns>
        ///
        public bool IsTrackTypeSupported( Type type )
        {
            // Matches the exact type only; a subclass of a listed track type is not accepted.
            return supportedTrackTypes.Contains( type );
        }

        /// <summary>
        ///   Gets the length of an instantiated value source in seconds
        /// </summary>
        ///
        public double DefaultLength
        {
            // Every binding made through Create gets 5 seconds, and no member shown changes it
            // afterwards.
            get { return defaultLength; }
        }

        /// <summary>
        ///   Gets the type of the value source. If this is
        ///   null, the mapping doesn't represent a real value source type but something
        ///   ctype dependent, like a track group. This is mostly useful for file format compatibility
        ///   when deserializing
        /// </summary>
        ///
        public Type TrackItemType
        {
            // Create reads the type's Name for the ID, so bindings made through Create always have
            // a type here.
            get { return trackItemType; }
        }

        /// <summary>
        ///   Gets the entity type of the item to create
        /// </summary>
        ///
        public ResourceID EntityType
        {
            get { return itemEntityTypeID; }
        }

        #endregion

        #region Public Methods

        /// <inheritdoc />
        ///
        public override string ToString()
        {
            // Name is shown as the list text, so a null name shows as empty in a list.
            return Name;
        }

        /// <summary>
        ///   Creates a value source wrapper binding from the given value source type and a name string.
        /// </summary>
        ///
        /// <param name="trackItemType">
        ///   Value source class type
        /// </param>
        ///
        /// <param name="nameInList">
        ///   Name of the item
        /// </param>
        ///
        /// <param name="allowUserCreation">
        ///   If true, the item can be created through the "create item" dialog
        /// </param>
        ///
        /// <param name="itemEntityTypeID">
        ///   Entity type of the new items to create
        /// </param>
        ///
        /// <param name="supportedPropertyTypes">
        ///   Enumerable list of supported resource type names or class IDs
        /// </param>
        ///
        /// <param name="supportedTrackTypes">
        ///   Track types that can receive this item, e.g. TransformTrackWidget
        /// </param>
        ///
        /// <returns>
        ///   New ValueSourceWrapperBinding instance
        /// </returns>
        ///
        public static ValueSourceWrapperBinding Create( Type trackItemType, string nameInList, bool allowUserCreation, string itemEntityTypeID,  IEnumerable<string> supportedPropertyTypes, IEnumerable<Type> supportedTrackTypes )
        {
            // Only this factory builds instances, because the constructor is private.
            var vsw = new ValueSourceWrapperBinding();
            // The ID is the short type name without namespace, so two types with the same short
            // name in different namespaces get the same ID.
            vsw.id = trackItemType.Name;
            vsw.name = nameInList;
            vsw.trackItemType = trackItemType;
            vsw.AllowUserCreation = allowUserCreation;
            // The entity type string is wrapped as given, with no check here, so a bad string only
            // shows up where the ID is used.
            vsw.itemEntityTypeID = new ResourceID( itemEntityTypeID );
            vsw.defaultLength = 5.0;

            // Null means no supported types: the lists stay empty and every lookup returns false,
            // which suits track groups and sets.
            if( supportedPropertyTypes != null )
            {
                // Items are copied into the binding's own list, so later changes to the caller's
                // collection have no effect here.
                foreach( string propertyType in supportedPropertyTypes )
                {
                    vsw.supportedPropertyTypes.Add( propertyType == null ? null : propertyType.ToLowerInvariant() );
                }
            }

            if( supportedTrackTypes != null )
            {
                vsw.supportedTrackTypes.AddRange( supportedTrackTypes );
            }

            return vsw;
        }

        #endregion
    }
}
