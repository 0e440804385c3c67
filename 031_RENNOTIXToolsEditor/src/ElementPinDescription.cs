/*
 * Pairs a graph element with a pin description, plus validity and square-shape flags, and turns
 * that pair into the element's actual pin on demand. ConnectionDescription uses GetGraphPin for
 * both of its endpoints, so any lookup change here affects connection lookup too.
 */
namespace RENNOTIX.Tools.Editor
{
    using RENNOTIX.Tools.GraphControl;

    internal class ElementPinDescription
    {
        private IElement element;
        private PinDescription pinDescription;
        private bool isValid;
        private bool isSquare;

        /// <summary>
        /// Leaves Element null, so GetGraphPin returns null until Element is set. IsValid starts
        /// false here, unlike ConnectionDescription, whose IsValid starts true.
        /// </summary>
        public ElementPinDescription()
        {
        }

        /// <summary>
        /// Delegates to the full constructor with isSquare set to false.
        /// </summary>
        public ElementPinDescription(IElement element, PinDescription pinDescription, bool isValid) : this(element, pinDescription, isValid, false)
        {
        }

        public ElementPinDescription(IElement element, PinDescription pinDescription, bool isValid, bool isSquare)
        {
            this.element = element;
            this.pinDescription = pinDescription;
            this.isValid = isValid;
            this.isSquare = isSquare;
        }

        /// <summary>
        /// The pin is looked up by description on each call rather than cached, so the result
        /// follows the element's current pins.
        /// </summary>
        public IPin GetGraphPin()
        {
            if (this.Element == null)
            {
                return null;
            }
            return this.Element.GetPinFromName(this.PinDescription);
        }

        public IElement Element
        {
            get => 
                this.element;
            set => 
                this.element = value;
        }

        public PinDescription PinDescription
        {
            get => 
                this.pinDescription;
            set => 
                this.pinDescription = value;
        }

        public bool IsValid
        {
            get => 
                this.isValid;
            set => 
                this.isValid = value;
        }

        public bool IsSquare
        {
            get => 
                this.isSquare;
            set => 
                this.isSquare = value;
        }
    }
}
