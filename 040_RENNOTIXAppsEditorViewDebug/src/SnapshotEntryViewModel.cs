using RENNOTIX.Tools.G2Utility;
using System.Collections.Generic;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Files;

namespace RENNOTIX.Apps.Editor.View.Debug
{
    /// <summary>
    /// Represents a single entry for a <see langword="Snapshot"/> view that provides the difference of two <see langword="Snapshots"/>.
    /// </summary>
    public class SnapshotEntryViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SnapshotEntryViewModel"/> using the provided entity or file.
        /// </summary>
        /// <param name="o">The object to create this view model for. Can be an <see cref="Entity"/> instance or a derived <see cref="EntityFile"/>.</param>
        /// <param name="wasRemoved">Flag to indicate whether the entity was removed.</param>
        /// <param name="wasAdded"> Flag to indicate whether the entity was added.</param>
        /// <param name="propertiesChanged"> Flag to indicate whether the properties were changed.</param>
        public SnapshotEntryViewModel(object o, bool wasRemoved, bool wasAdded, bool propertiesChanged)
        {
            // The entity check runs first, so an object that is both an Entity and an EntityFile
            // is shown as an entity with its ID.
            Entity entity = o as Entity;
            if ( entity != null )
            {
                Id = entity.ID;
                Name = entity.Name;
                Type = entity.EntityType.ToString();
            }
            else
            {
                EntityFile entityFile = o as EntityFile;
                // Anything that is neither an Entity nor an EntityFile fails this requirement; the
                // following lines dereference entityFile without another check.
                G2Debug.Require(entityFile != null);
                // IsEntity depends on Id being null for file entries, so files must never be given
                // an ID here.
                Id = null;
                Name = entityFile.Name;
                // Files use the runtime type name, so each derived file class shows its own name
                // rather than a shared kind.
                Type = entityFile.GetType().Name;
            }

            // The flags are checked in priority order: a removed entry reads "Removed" even if it
            // is also flagged as added or changed.
            if ( wasRemoved )
            {
                Difference = "Removed";
            }
            else if ( wasAdded )
            {
                Difference = "Added";
            }
            else if ( propertiesChanged )
            {
                // When all three flags are false, Difference stays null.
                Difference = "Changed";
            }

            WasRemoved = wasRemoved;
            WasAdded = wasAdded;
            PropertiesChanged = propertiesChanged;
            // The list starts empty and is filled after construction; the setter is private, so
            // callers add to this instance instead of replacing it.
            Properties = new List<PropertyDifferenceViewModel>();
        }

        /// <summary>
        /// Gets a list of <see langword="PropertyDifferenceViewModel"/> that provides the properties and their old and current value.
        /// </summary>
        public List<PropertyDifferenceViewModel> Properties { get; private set; }

        /// <summary>
        /// Gets the unique ID of the entity for this view model. Will be <see langword="null"/> if this is a file entry view model.
        /// </summary>
        public EntityID Id { get; private set; }

        /// <summary>
        /// Gets the name of the entity for this view model.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the type of the entry. For an entity, this is the <see langword="EntityType"/> and for file view model, this is the type name of the file instance.
        /// </summary>
        public string Type { get; private set; }

        /// <summary>
        /// Gets a flag indicating whether this view model is for an entity (as opposed to a file).
        /// </summary>
        public bool IsEntity { get { return Id != null; } }

        /// <summary>
        /// Gets the type of difference. May be either <see langword="Removed, Added or Changed"/>
        /// </summary>
        public string Difference { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this entry was removed.
        /// </summary>
        public bool WasRemoved { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this entry was added.
        /// </summary>
        public bool WasAdded { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this entry's properties were changed.
        /// </summary>
        public bool PropertiesChanged { get; private set; }
    }
}
