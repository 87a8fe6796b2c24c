using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Janus.Windows.FilterEditor
{
    /// <summary>
    /// A TableLayoutPanel with a transparent background, so the frame painted behind it shows
    /// through.
    /// </summary>
    [ToolboxItem(false)]
    internal class TransparentTableLayoutPanel : TableLayoutPanel
    {
        public TransparentTableLayoutPanel()
        {
            this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            this.BackColor = Color.Transparent;
        }
    }
}
