/*
 * Callback receiving a single HelpTopic value and returning nothing.
 */
using RENNOTIX.Tools.G2Utility.WikiHelp;

namespace RENNOTIX.ToolsBase.Controls
{
    public delegate void TopicClickedHandler(HelpTopic helpTopic);
}
