using System;

namespace RENNOTIX.Tools.EntityModel
{
    /// <summary>
    /// Thrown when a property is referenced that cannot be found.
    /// </summary>
    public class PropertyNotFoundException : InvalidOperationException
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public PropertyNotFoundException()
        {
        }

        /// <summary>
        /// Create a new <see cref="PropertyNotFoundException"/> with the specified
        /// message.
        /// </summary>
        /// <param name="message">The exception message.</param>
        public PropertyNotFoundException(string message)
            : base(message)
        {
        }

    }
}
