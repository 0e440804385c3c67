using System.Drawing;

namespace RENNOTIX.Tools.GraphControl
{
    /// <summary>
    /// Represents an error icon attached to a visible element.
    /// </summary>
    sealed class GVElementErrorIcon : GVObject, IErrorIcon
    {
        // Instance fields
        Image errorIcon;
        /// <summary>
        /// The icon keeps a back reference to its owning element; an element holds at most one
        /// icon.
        /// </summary>
        IElement element;

        // Constructors
        public GVElementErrorIcon(IElement e)
        {
            element = e;
        }

        // IErrorIcon
        public IElement Element { get { return element; } }

        public Image IconImage
        {
            get { return errorIcon; }
            set
            {
                // Setting the image does not repaint; the owning element's ErrorIcon setter
                // requests that.
                errorIcon = value;
            }
        }
    }
}
