/*
 * Signature reporting, for each word, whether a help topic now exists.
 */
using System.Collections.Generic;

namespace RENNOTIX.Tools.G2Utility.WikiHelp
{
	public delegate void HelpTopicExistenceUpdatedHandler( IEnumerable<KeyValuePair<string, bool>> updatedWords );
}
