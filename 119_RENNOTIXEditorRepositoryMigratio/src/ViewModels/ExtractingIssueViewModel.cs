/*
 * Turns the item and outfit MappingIssues from extraction into one flat list of rows. Each row has
 * a message, an "Item" or "Outfit" type label and, where one applies, the entity concerned.
 * CreateFromIssues drives the other factories: CreateFromMissingId builds missing-id rows,
 * CreateFromDuplicateGuid builds duplicate-id rows, and CreateFromMessage builds summary rows. The
 * order of those calls fixes the order of the rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Editor.RepositoryMigration.Models;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Editor.RepositoryMigration.ViewModels
{
    /// <summary>
    /// Entity stays null for summary rows built from a plain message.
    /// </summary>
    public class ExtractingIssueViewModel
    {
        public Entity Entity { get; set; }
        public string Message { get; set; }
        public string Type { get; set; }

        public static IEnumerable<ExtractingIssueViewModel> CreateFromIssues(MappingIssues itemIssues,
            MappingIssues outfitIssues)
        {
            // The resulting order is: item missing-id rows, item summary, outfit summary, outfit
            // missing-id rows, item duplicates, then outfit duplicates. For example, two item
            // entities without ids and nothing else gives two id rows followed by "No Issues" rows
            // for Item and Outfit.
            List<ExtractingIssueViewModel> issues = itemIssues.EntitiesWithMissingRepositoryIDs.Select(
                entity =>
                    CreateFromMissingId(entity, "Item")).ToList();
            // A summary row is added for each kind in every case, so the list is never empty. An
            // empty error message becomes the "No Issues" text.
            if (itemIssues.ErrorMessage.IsNullOrEmpty())
            {
                issues.Add(CreateFromMessage("No Issues", "Item"));
            }
            else
            {
                issues.Add(CreateFromMessage(itemIssues.ErrorMessage, "Item"));
            }
            if (outfitIssues.ErrorMessage.IsNullOrEmpty())
            {
                issues.Add(CreateFromMessage("No Issues", "Outfit"));
            }
            else
            {
                issues.Add(CreateFromMessage(outfitIssues.ErrorMessage, "Outfit"));
            }
            issues.AddRange(
                outfitIssues.EntitiesWithMissingRepositoryIDs.Select(
                    entity =>
                        CreateFromMissingId(entity, "Outfit")));
            // Each pair's key is used as the entity and its value as the repeated Guid.
            issues.AddRange(
                itemIssues.DuplicateRepositoryIds.Select(
                    entityGuidPair =>
                        CreateFromDuplicateGuid(entityGuidPair.Key, entityGuidPair.Value, "Item")));
            issues.AddRange(
                outfitIssues.DuplicateRepositoryIds.Select(
                    entityGuidPair =>
                        CreateFromDuplicateGuid(entityGuidPair.Key, entityGuidPair.Value, "Outfit")));
            return issues;
        }

        public static ExtractingIssueViewModel CreateFromMessage(string message, string type)
        {
            return new ExtractingIssueViewModel {Message = message, Type = type};
        }

        public static ExtractingIssueViewModel CreateFromMissingId(Entity entity, string type)
        {
            var message = string.Format(Messages.NO_REPOSITORY_ID,
                                        entity.Path);
            return new ExtractingIssueViewModel {Entity = entity, Message = message, Type = type};
        }

        public static ExtractingIssueViewModel CreateFromDuplicateGuid(Entity entity, Guid guid, string type)
        {
            var message = string.Format(Messages.DUPLICATE_REPOSITORY_ID, entity.Path, guid.ToString());
            return new ExtractingIssueViewModel {Entity = entity, Message = message, Type = type};
        }
    }
}
