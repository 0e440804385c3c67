/*
 * Describes a connection between two element pins and resolves it against a live graph control.
 * Both the connection lookup and the existence check go through each endpoint's GetGraphPin, so
 * they reflect the graph's state at the time of the call rather than any stored pin. The displayed
 * colour is taken from the validity flag first and only then from the optional base colour.
 */
namespace RENNOTIX.Tools.Editor
{
    using RENNOTIX.Tools.GraphControl;
    using System.Drawing;

    internal class ConnectionDescription
    {
        private ElementPinDescription from;
        private ElementPinDescription to;
        private bool isValid = true;
        private Color? baseColor;
        private bool showArrowHead = true;
        private bool isReadOnly;

        /// <summary>
        /// Both endpoints are resolved fresh on every call. PinsExistInGraph can be checked first
        /// so that FindPinConnection is not handed a null pin.
        /// </summary>
        public IPinConnection GetGraphConnection(IGraphControl graphControl) => 
            graphControl.FindPinConnection(this.From.GetGraphPin(), this.To.GetGraphPin());

        /// <summary>
        /// This is false when either endpoint has no element or its element has no pin matching the
        /// description.
        /// </summary>
        public bool PinsExistInGraph() => 
            (this.From.GetGraphPin() != null) && (this.To.GetGraphPin() != null);

        public ElementPinDescription From
        {
            get => 
                this.from;
            set => 
                this.from = value;
        }

        public ElementPinDescription To
        {
            get => 
                this.to;
            set => 
                this.to = value;
        }

        public bool IsValid
        {
            get => 
                this.isValid;
            set => 
                this.isValid = value;
        }

        public Color? BaseColor
        {
            get => 
                this.baseColor;
            set => 
                this.baseColor = value;
        }

        /// <summary>
        /// Invalidity overrides BaseColor, giving red (230, 30, 30) at the graph control's shared
        /// connection alpha. A valid connection with no base colour yields null.
        /// </summary>
        public Color? Color
        {
            get
            {
                if (!this.IsValid)
                {
                    return new Color?(System.Drawing.Color.FromArgb(GraphControl.CONNECTION_TRANSPARENCY, 230, 30, 30));
                }
                return this.BaseColor;
            }
        }

        public bool ShowArrowHead
        {
            get => 
                this.showArrowHead;
            set => 
                this.showArrowHead = value;
        }

        public bool IsReadOnly
        {
            get => 
                this.isReadOnly;
            set => 
                this.isReadOnly = value;
        }
    }
}
