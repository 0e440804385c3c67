/*
 * Base for a computed column value: a subclass is built with the names of the columns it reads,
 * and GetValue receives those columns' values in the same order and returns the result.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace RENNOTIX.Tools.G2Utility
{
    public abstract class DataColumnExpression
    {
        private readonly List<string> args;

        #region Constructors

        protected DataColumnExpression(params string[] args)
        {
            // Copying keeps later changes to the caller's array out of Args.
            this.args = new List<string>(args);
        }

        #endregion

        #region Properties

        public ReadOnlyCollection<string> Args
        {
            get { return args.AsReadOnly(); }
        }

        #endregion

        #region Methods

        public abstract object GetValue(object[] args);

        #endregion
    }
}
