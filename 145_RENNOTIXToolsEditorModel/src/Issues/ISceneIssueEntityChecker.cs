using System;
using System.Collections.Generic;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.Tools.Editor.Model.Files;

namespace RENNOTIX.Tools.Editor.Model.Issues
{
	/// <summary>
	/// An interface invariant that provides methods for to scene model to perform validation of an entity while adding it to a scene (or folder)
	/// The usage example can be found on RENNOTIX.Tools.Editor.Model.AnimGraph.AGItemChecker.
	/// </summary>
	public interface ISceneIssueEntityChecker
	{
		/// <summary>
		/// Properties come already split into invalid and valid ones. Issues are reported through
		/// the factory and not returned.
		/// </summary>
		void Check(Scene scene, Entity entity, IEnumerable<KeyValuePair<string, Object>> invalidProperties, 
			IEnumerable<KeyValuePair<string, Object>> validProperties, IIssueFactory issueFactory);
	}
}
