/*
 * Pairs a filter's display name with the lowercase extensions it accepts; the browser compares
 * each result's lowercased extension against this list and uses a null list for its unrestricted
 * entry.
 */
namespace RENNOTIX.Apps.AnimationTool2.ViewModels
{
    using System.Collections.Generic;

    public class ResourceFilterViewModel
    {
        private string          _displayName;
        private List<string>    _extensions;
        
        public ResourceFilterViewModel(string displayName, List<string> extensions)
        {
            _displayName = displayName;
            _extensions = extensions;
        }

        public string DisplayName
        {
            get { return _displayName; }
        }

        public List<string> Extensions
        {
            get { return _extensions; }
        }
    }
}
