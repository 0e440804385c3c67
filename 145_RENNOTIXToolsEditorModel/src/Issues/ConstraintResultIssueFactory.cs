using System.ComponentModel;
using System.Drawing.Imaging;
using System.Windows.Forms;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.UserDialog;
using RENNOTIX.Tools.Editor.Model.Constraints;

namespace RENNOTIX.Tools.Editor.Model.Issues {
	/// <summary>
	/// Issue factory which works with the ConstraintResult class of Scene Explorer, and translates errors into disallows
	/// and all other issues into warnings.
	/// </summary>
	public class ConstraintResultIssueFactory : IIssueFactory {
		/// <summary>
		/// Constructs a ConstraintResultIssueFactory.
		/// </summary>
		/// <param name="result">The ConstraintResult we are adding issues to. If it is null, we will construct our own.</param>
		/// <param name="constraintCategory">The category under which issues of error severity are disallowed.</param>
		public ConstraintResultIssueFactory(ConstraintResult result, ConstraintCategory constraintCategory = ConstraintCategory.SOFT) {
			// With a null result, issues go into a private ConstraintResult that no caller can
			// read.
			Result = result != null ? result : new ConstraintResult();
			ConstraintCategory = constraintCategory;
		}

		public virtual void Create(IssueType type, IssueSeverity severity, Entity fromEntity, Entity toEntity, Files.BrickFile fromBrick,
			Files.BrickFile toBrick, ISceneIssueFixer fixer, string property, string propertyDisplayName, string description) {
			// Relies on the numeric order of IssueSeverity: ERROR and anything above it disallow
			// under the configured category, and everything below only warns. Entity, brick, fixer
			// and property details are ignored.
			if (((int)severity) >= (int)IssueSeverity.ERROR) {
				Result.Disallow(ConstraintCategory, description);
			}
			else {
				Result.Warning(description);
			}
		}

		private ConstraintResult Result {
			get;
			set;
		}

		private ConstraintCategory ConstraintCategory {
			get;
			set;
		}
	}
}
