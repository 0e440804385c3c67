/*
 * Internal signature reporting, for each page key, whether that page exists.
 */
using System.Collections.Generic;

namespace RENNOTIX.Tools.G2Utility.WikiHelp
{
	internal delegate void PageExistenceUpdatedHandler( IEnumerable<KeyValuePair<string, bool>> updatedPages );
}
