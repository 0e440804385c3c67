using System.Collections.Generic;
using System.Windows.Forms;
using RENNOTIX.Editor.EntityListModel;
using RENNOTIX.Editor.Services;

namespace RENNOTIX.Editor.EntityReplaceEngine
{
    /// <summary>
    ///     Interface for a replace target.
    /// </summary>
    public interface IEntityReplaceTarget
    {

        /// <summary>
        ///     Gets the display name of the target.
        /// </summary>
        string DisplayName
        {
            get;
        }

        /// <summary>
        ///     Gets a list of parameters this target needs for performing
        ///     the replace operation.
        /// </summary>
        IEnumerable<EntityReplaceParameter> Parameters
        {
            get;
        }

        /// <summary>
        ///     Validates the parameters.
        /// </summary>
        /// <param name="paramValues">
        ///     values of all parameters to validate
        /// </param>
        /// <param name="errors">
        ///     a map from parameter name to errors for each invalid parameter value
        /// </param>
        /// <returns></returns>
        bool ValidateParameters(
            IDictionary<string, string> paramValues,
            out IDictionary<string, string> errors);

        /// <summary>
        ///     Determines whether data can be dragged on a parmeter.
        /// </summary>
        /// <param name="parameter">
        ///     the paramter for with dragging is tested
        /// </param>
        /// <param name="data">
        ///     the data to test
        /// </param>
        /// <param name="newParamValue">
        ///     receives a new value for the parameter, maybe null
        /// </param>
        /// <returns></returns>
        bool CanDragDataToParameter(EntityReplaceParameter parameter, IDataObject data, out string newParamValue);

        /// <summary>
        ///     Perform a parameter replace on a set of entity list items.
        /// </summary>
        /// <param name="operation">
        ///     Describes the replace operation to perform, whereas the items are selected from the scenegraph
        /// </param>
        /// <param name="items">
        ///     a set of items fitering the entities. All items will have the same
        ///     ResourceID in <see cref="EntityListItem.StoredInResourceID"/>.
        /// </param>
        bool Replace(EntityReplaceOperation operation, IEntityDocument document, IEnumerable<EntityListItem> items);

    }
}
