/*
 * Gathers reported issues. Each Create call packs its arguments into one SceneIssue and adds it to
 * the collection passed to the constructor, which the caller keeps and reads afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.Editor.Model.Files;

namespace RENNOTIX.Tools.Editor.Model.Issues {
    /// <summary>
    /// Issue factory that adds all issues to a collection specified at construction.
    /// </summary>
    public class SceneIssueFactory : IIssueFactory {
        /// <summary>
        /// The collection is held by reference, so every addition shows up in the caller's own
        /// instance.
        /// </summary>
        public SceneIssueFactory(ICollection<SceneIssue> issues) {
            Issues = issues;
        }

        /// <summary>
        /// No filtering happens here: every call adds exactly one issue whatever its type or
        /// severity, and the fixer is stored on the issue unchanged.
        /// </summary>
        public void Create(IssueType type, IssueSeverity severity, Entity fromEntity, Entity toEntity, BrickFile fromBrick, BrickFile toBrick, ISceneIssueFixer fixer,
                           string property, string propertyDisplayName, string description) {
            var issue = new SceneIssue {
                Type = type,
                Severity = severity,
                FromEntity = fromEntity,
                ToEntity = toEntity,
                FromBrick = fromBrick,
                ToBrick = toBrick,
                Property = property,
                PropertyDisplayName = propertyDisplayName,
                Description = description,
                Fixer = fixer
            };

            Issues.Add(issue);
        }

        private ICollection<SceneIssue> Issues {
            get;
            set;
        }
    }
}
