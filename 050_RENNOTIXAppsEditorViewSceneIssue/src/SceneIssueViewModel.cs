/*
 * Wraps a scene issue for display, passing its own fields through and building text columns from
 * its two entities and two brick files. Each derived name or ID string falls back to an empty
 * string when the entity or brick it reads is null, instead of dereferencing it. Contains checks a
 * search string against seven of these texts, ignoring case under the invariant culture, so a
 * filter can keep or hide the row.
 */
using System;
using System.Linq;

using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.Editor.Model.Issues;

namespace RENNOTIX.Apps.Editor.View.SceneIssues
{
    /// <summary>
    /// A view model for a scene issue.
    /// </summary>
    public class SceneIssueViewModel
    {
		//==============================================================
        // Private constants

        private const string NONE = "";

        //==============================================================
        // Public constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="issue">The source scene issue.</param>
        public SceneIssueViewModel(SceneIssue issue)
        {
            // Only the reference is kept. Every property reads through it on each get, so nothing
            // is cached here and values follow the issue as it is at read time.
            this.issue = issue;
        }

        //==============================================================
        // Private Properties

        private readonly SceneIssue issue;

        //==============================================================
        // Public Properties

        public SceneIssue SceneIssue
        {
            get { return this.issue; }
        }

        public IssueType Type
        {
            get { return this.issue.Type; }
        }

        public string TypeString
        {
            get { return this.issue.TypeString; }
        }

        public IssueSeverity Severity
        {
            get { return this.issue.Severity; }
        }

        public Entity FromEntity
        {
            get { return this.issue.FromEntity; }
        }

        public Entity ToEntity
        {
            get { return this.issue.ToEntity; }
        }

        public BrickFile FromBrick
        {
            get { return this.issue.FromBrick; }
        }

        public BrickFile ToBrick
        {
            get { return this.issue.ToBrick; }
        }

        public string Description
        {
            get { return this.issue.Description; }
        }

        public string Property
        {
            get { return this.issue.Property; }
        }

        public string PropertyDisplayName
        {
            get { return this.issue.PropertyDisplayName; }
        }

        public string FromName
        {
            // NONE is the empty string, so an issue without a source entity shows a blank name
            // rather than failing on a null reference.
            get { return this.FromEntity == null ? NONE : this.FromEntity.Name; }
        }

        public string ToName
        {
            get { return this.ToEntity == null ? NONE : this.ToEntity.Name; }
        }

        public string FromId
        {
            get { return this.FromEntity == null ? NONE : this.FromEntity.ID.ToString(); }
        }

        public string ToId
        {
            get { return this.ToEntity == null ? NONE : this.ToEntity.ID.ToString(); }
        }

        public string FromNameId
        {
            // For example, an entity named Door with ID 12 gives "Door(12)". The null check
            // matters: without it a missing entity would yield "()", since FromName and FromId are
            // both empty then.
            get { return this.FromEntity == null ? NONE : $"{this.FromName}({this.FromId})"; }
        }

        public string ToNameId
        {
            get { return this.ToEntity == null ? NONE : $"{this.ToName}({this.ToId})"; }
        }

        public string FromBrickName
        {
            get { return this.FromBrick == null ? NONE : this.FromBrick.Name; }
        }

        public string ToBrickName
        {
            get { return this.ToBrick == null ? NONE : this.ToBrick.Name; }
        }

        public string FromBrickId
        {
            get { return this.FromBrick == null ? NONE : this.FromBrick.ResourceID.ToString(); }
        }

        public string ToBrickId
        {
            get { return this.ToBrick == null ? NONE : this.ToBrick.ResourceID.ToString(); }
        }

        public string PropertyId
        {
            // Unlike the entity and brick composites, there is no null guard here, so an issue
            // with no property text still produces "()".
            get { return $"{this.PropertyDisplayName}({this.Property})"; }
        }

        public string SeverityText
        {
            // Gives the enum member's name, for example the name of the severity value itself, not
            // a localized label.
            get { return this.Severity.ToString(); }
        }

        //==============================================================
        // Public methods

        public bool Contains(string searchString)
        {
            // Each step short-circuits through ||, so once one field matches, the remaining
            // StringUtil calls are skipped; the order only decides which fields are tested first.
            // Property, PropertyDisplayName, TypeString and SeverityText are not part of the
            // search.
            bool contains = false;
            // Missing entities and bricks reach these calls as empty strings through the fallbacks
            // above, never as null.
            contains = contains || StringUtil.Contains(this.FromName, searchString, StringComparison.InvariantCultureIgnoreCase);
            contains = contains || StringUtil.Contains(this.ToName, searchString, StringComparison.InvariantCultureIgnoreCase);
            contains = contains || StringUtil.Contains(this.FromId, searchString, StringComparison.InvariantCultureIgnoreCase);
            contains = contains || StringUtil.Contains(this.ToId, searchString, StringComparison.InvariantCultureIgnoreCase);
            contains = contains || StringUtil.Contains(this.FromBrickName, searchString, StringComparison.InvariantCultureIgnoreCase);
            contains = contains || StringUtil.Contains(this.ToBrickName, searchString, StringComparison.InvariantCultureIgnoreCase);
            // Description is passed straight from the issue, without the empty-string fallback the
            // other texts get.
            contains = contains || StringUtil.Contains(this.Description, searchString, StringComparison.InvariantCultureIgnoreCase);
            return contains;
        }

        //==============================================================
    }
}
