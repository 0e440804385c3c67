using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;

namespace RENNOTIX.Base.Model.EntityValidation
{
    /// <summary>
    /// Utility class used to validate scene assets.
    /// </summary>
    public sealed class SceneValidationHelper
    {
        /// <summary>
        /// Construct a new <see cref="SceneValidationHelper"/>.
        /// </summary>
        public SceneValidationHelper()
        {
        }
    }
}
