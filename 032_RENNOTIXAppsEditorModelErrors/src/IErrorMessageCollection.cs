using System.Collections.Generic;
using System.ComponentModel;
using RENNOTIX.Base.Model.Errors;

namespace RENNOTIX.Apps.Editor.Model.Errors
{
    /// <summary>
    /// Read-only bindable collection of the error messages held by the ErrorManager.
    /// </summary>
    public interface IErrorMessageCollection : IBindingList, IList<ErrorMessage>
    {
    }
}
