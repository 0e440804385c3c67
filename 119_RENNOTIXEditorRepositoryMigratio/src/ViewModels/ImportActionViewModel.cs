/*
 * Describes rows in an import action list. Each row carries an action, a record type, info text, a
 * repository id and, for rows built by Create, an editor entity. The three deletion factories read
 * the name and id from an existing repository Record, fix the action to "Remove Record" and leave
 * Entity null. Create instead lets the caller supply every field.
 */
using System;
using RENNOTIX.Tools.Repository.Core;

namespace RENNOTIX.Editor.RepositoryMigration.ViewModels
{
    public class ImportActionViewModel
    {
        public RENNOTIX.Tools.Editor.Model.Entity Entity { get; set; }
        public string Type { get; set; }
        public string Info { get; set; }
        public string Action { get; set; }
	    public Guid RepositoryId { get; set; }

        /// <summary>
        /// Info comes from the record's "CommonName" value through GetStringValueOrEmptyString, and
        /// RepositoryId from its ID_.
        /// </summary>
        public static ImportActionViewModel CreateFirearmDeleted(Record toDelete)
        {
            return new ImportActionViewModel
            {
                Action = "Remove Record",
                Type = "Firearm",
                Info = toDelete.GetStringValueOrEmptyString("CommonName"),
				RepositoryId = toDelete.ID_
            };
        }

        /// <summary>
        /// Performs no checks: the caller chooses the type and action strings, and may pass any
        /// entity.
        /// </summary>
        public static ImportActionViewModel Create(string type, string action, RENNOTIX.Tools.Editor.Model.Entity entity,
                                                   Guid repositoryId, string info)
        {
            return new ImportActionViewModel
                       {
                           Action = action,
                           Type = type,
                           Entity = entity,
                           Info = info,
                           RepositoryId = repositoryId
                       };
        }

        public static ImportActionViewModel CreateItemDeleted(Record itemToDelete)
        {
            return new ImportActionViewModel
                       {
                           Action = "Remove Record",
                           Type = "Item",
                           Info = itemToDelete.GetStringValueOrEmptyString("CommonName"),
						   RepositoryId = itemToDelete.ID_
                       };
        }

        /// <summary>
        /// Same shape as the firearm and item deletion factories, differing only in the "Outfit"
        /// type label.
        /// </summary>
        public static ImportActionViewModel CreateOutfitDeleted(Record outfitToDelete)
        {
            return new ImportActionViewModel
                       {
                           Action = "Remove Record",
                           Type = "Outfit",
                           Info = outfitToDelete.GetStringValueOrEmptyString("CommonName"),
						   RepositoryId = outfitToDelete.ID_
                       };
        }
    }
}
