/*
 * Holds one content type's pending repository changes, split into records to update, add or
 * delete. Deletions are kept as Record while updates and additions use the Data type.
 */
using System;
using System.Collections.Generic;
using RENNOTIX.Tools.Repository.Core;

namespace RENNOTIX.Editor.RepositoryMigration.Models
{
    public class Differences<Data>
    {
        public static String Update = "Update";
        public static String Remove = "Remove Record";
        public static String Add = "Add";

        public String ContentName;

        public readonly List<Data> ToUpdate = new List<Data>();
        public readonly List<Data> ToAdd = new List<Data>();
        public readonly List<Record> ToDelete = new List<Record>();

        /// <summary>
        /// True when any of the three lists has at least one entry.
        /// </summary>
        public Boolean HasDifferences()
        {
            return ToUpdate.Count > 0 || ToAdd.Count > 0 || ToDelete.Count > 0;
        }
    }
}
