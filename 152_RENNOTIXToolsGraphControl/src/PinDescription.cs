namespace RENNOTIX.Tools.GraphControl
{
    /// <summary>
    /// Pin placement and name used to describe a pin.
    /// </summary>
    public class PinDescription
    {
        public PinDescription()
        {
        }

        public PinDescription(Placement placement, string pinName)
        {
            Placement = placement;
            Name = pinName;
        }

        public Placement Placement
        {
            get { return placement; }
            set { placement = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        private Placement placement;
        private string name;
    }
}
