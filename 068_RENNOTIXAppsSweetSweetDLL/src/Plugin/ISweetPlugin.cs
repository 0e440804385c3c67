/*
 * Declares plugins that are given a loaded script and then run through Execute, optionally
 * receiving string arguments first.
 */
using System.Collections.Specialized;
using RENNOTIX.Apps.Sweet.SweetDLL.Core;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Plugin
{
	public interface ISweetPlugin
	{
		bool Execute();

		void SetScript(ScriptModel model);
	}

	public interface ISweetArgumentPlugin : ISweetPlugin
	{
		void SetArguments(StringDictionary args);
	}
}
