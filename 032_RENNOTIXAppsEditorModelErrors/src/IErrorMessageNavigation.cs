using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Base.Model.Errors;

namespace RENNOTIX.Apps.Editor.Model.Errors
{
    /// <summary>
    /// Describes how to go to a particular place in the editor for some type of origin.
    /// </summary>
    public interface IErrorMessageNavigation
    {
        /// <summary>
        /// Goes to the specified place in the editor that is described by <paramref name="origin"/>.
        /// </summary>
        /// <param name="origin">Describes a place in the editor to navigate to.</param>
        void GoTo(IErrorMessageOrigin origin);
    }
}
