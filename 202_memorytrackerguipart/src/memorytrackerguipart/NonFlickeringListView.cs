using System.Windows.Forms;

namespace memorytrackerguipart
{
    /// <summary>
    /// A list view that paints through a back buffer, so frequent updates do not flicker.
    /// </summary>
    public class NonFlickeringListView : ListView
    {
        public NonFlickeringListView()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
        }
    }
}
