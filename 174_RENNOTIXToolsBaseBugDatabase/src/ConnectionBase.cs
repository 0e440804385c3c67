using System.Linq;
using System.Xml;

using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.BugDatabase
{
    /// <summary>
    /// All Connections to bug databases inherit from, and are capable an of providing bug-filing 
    /// abilities through a common interface
    /// </summary>
    public abstract class ConnectionBase
    {
        /////////////////////////////////////
        // GENERAL OPERATONS 

        public virtual bool Initialize(XmlNode settings)
        {
            // The base accepts any settings; subclasses combine this result with their own checks.
            return true;
        }

        /////////////////////////////////////
        // HIGH-LEVEL BEHAVIOR 

        /// <summary>
        /// Create a bug with the given context and description
        /// </summary>
        /// <param name="context"></param>
        /// <param name="description"></param>
        public abstract void CreateBug(BugDatabase.Context context, string description);
    }
}
