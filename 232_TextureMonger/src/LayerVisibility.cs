using System.Globalization;

namespace TextureMonger
{
    /// <summary>
    /// Whether a layer is visible, and its number; written as "bool,int".
    /// </summary>
    public class LayerVisibility
    {
        private readonly bool visible;
        private readonly int number;

        public LayerVisibility(bool visible, int number)
        {
            this.visible = visible;
            this.number = number;
        }

        public override string ToString()
        {
            return visible.ToString() + "," + number.ToString(CultureInfo.InvariantCulture);
        }
    }
}
