/*
 * Declares the split modes for switch values, a validator contract over string lists with an error
 * context, and a property-to-properties rule map.
 */
using System.Collections.Generic;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Base.CommandLineParser
{
    public enum StringSplitBehavior
	{
        None,
        CommaSeparated,
        CommaSeparatedStripEmpty
	}

    public interface ICommandLineParserValidator
	{
        bool TryValidate(List<string> items, IErrorContext context);
	}

    public interface IHasCommandLineParserRules
	{
        Dictionary<System.Reflection.PropertyInfo, IEnumerable<System.Reflection.PropertyInfo>> Rules { get; }
    }
}
