using System;

namespace RENNOTIX.ToolsBase.Model.PropertyGrid
{
    /// <summary>
    /// Annotates a property with an arbitrary named constraint.
    /// </summary>
    /// <remarks>
    /// See also <see cref="PropertyGridConstraints"/>.
    /// </remarks>
    public sealed class G2PropertyConstraintAttribute : Attribute
    {
        /// <summary>
        /// Name is compared with ordinal string equality when looked up, so case must match
        /// exactly; duplicates resolve to the first attribute returned.
        /// </summary>
        public G2PropertyConstraintAttribute(string name, string value)
        {
            this.name = name;
            this.value = value;
        }

        public string Name
        {
            get { return name; }
        }

        public string Value
        {
            get { return value; }
        }

        private readonly string name;
        private readonly string value;
    }
}
