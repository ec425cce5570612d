using System.Windows.Forms;

namespace Minomex.FindMe
{
    /// <summary>
    /// The panel that MainForm paints the map on, double buffered so a pan or zoom doesn't flicker.
    /// </summary>
    public class DisplayPanel : Panel
    {
        public DisplayPanel()
        {
            DoubleBuffered = true;
        }
    }
}
