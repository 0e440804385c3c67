using System.Collections.Generic;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.Misc {
    public interface IResourceChooser {
        /// <summary>
        /// The resources currently selected in the chooser.
        /// </summary>
        IEnumerable<ResourceID> SelectedResources { get; }
    }
}
