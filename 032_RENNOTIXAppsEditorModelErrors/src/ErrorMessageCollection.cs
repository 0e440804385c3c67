/*
 * Gathers the error lists added to the base aggregate list into one collection exposed as
 * IErrorMessageCollection.
 */
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.Collections;
using RENNOTIX.Base.Model.Errors;

namespace RENNOTIX.Apps.Editor.Model.Errors
{
    internal sealed class ErrorMessageCollection : ReadOnlyAggregateBindingList<ErrorMessage>, IErrorMessageCollection
    {
        public ErrorMessageCollection()
            : base(true)
        {
        }
    }
}
