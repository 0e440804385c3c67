/*
 * Wraps one name string, set once in the constructor, as an error-message origin.
 */
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Base.Model.Errors
{
    public class StringOrigin : IErrorMessageOrigin
    {
        private string name;

        public StringOrigin(string name)
        {
            this.name= name;
        }
        /// <summary>
        /// Read-only; returns the name exactly as passed, including null.
        /// </summary>
        public string Name { get { return name; } }
    }
}
