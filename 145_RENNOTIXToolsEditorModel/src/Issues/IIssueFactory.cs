/*
 * Interface that scene checkers such as ISceneIssueEntityChecker.Check use to report issues.
 */
using RENNOTIX.Tools.Editor.Model.Files;

namespace RENNOTIX.Tools.Editor.Model.Issues
{
	public interface IIssueFactory
	{
		/// <summary>
		/// Returns nothing, so the implementation must keep each issue it creates.
		/// </summary>
		void Create(IssueType type, IssueSeverity severity, Entity fromEntity, Entity toEntity, 
			BrickFile fromBrick, BrickFile toBrick, ISceneIssueFixer fixer, string property, string propertyDisplayName, string description);
	}
}
