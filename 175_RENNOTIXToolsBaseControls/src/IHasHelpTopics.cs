/*
 * Exposes a read-only sequence of HelpTopic values.
 */
using System.Collections.Generic;
using RENNOTIX.Tools.G2Utility.WikiHelp;

namespace RENNOTIX.ToolsBase.Controls
{
    public interface IHasHelpTopics
    {
        IEnumerable<HelpTopic> HelpTopics { get; }
    }
}
