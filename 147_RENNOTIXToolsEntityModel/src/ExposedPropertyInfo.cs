using System;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.EntityModel
{
    /// <summary>
    /// Describes one single exposed property that will be shown in the editor.
    /// </summary>
    [Serializable]
    public struct ExposedPropertyInfo
    {
        private readonly string name;
        private readonly string displayName;
        private readonly string helpText;

        /// <summary>
        /// Constructs a new struct that describes the specified exposed property.
        /// </summary>
        /// <param name="name">The name of the exposed property.</param>
        /// <param name="displayName">The display name of the exposed property. This is shown to the user.</param>
        /// <param name="helpText">Descriptive information about the property in a human readable format. This is shown to the user as help text.</param>
        public ExposedPropertyInfo(string name, string displayName, string helpText)
        {
            this.name = name;
            this.displayName = displayName;
            this.helpText = helpText;
        }
        /// <summary>
        /// The name of the exposed property.
        /// </summary>
        public string Name
        {
            get { return name; }
        }
        /// <summary>
        /// The display name of the exposed property. This is shown to the user.
        /// </summary>
        public string DisplayName
        {
            get { return displayName; }
        }
        /// <summary>
        /// Descriptive information about the property in a human readable format. This is shown to the user as help text.
        /// </summary>
        public string HelpText
        {
            get { return helpText; }
        }
    }
}
