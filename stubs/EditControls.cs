// Stand-in for the outside library's Janus.Windows.EditControls namespace: a WinForms Button with
// the members that the filter editor sets.
using System;
using System.Drawing;
using System.Windows.Forms;
using Janus.Windows.Common;
using Janus.Windows.UI.CommandBars;

namespace Janus.Windows.EditControls
{
    public enum ButtonStyle
    {
        Normal,
        DropDown
    }

    /// <summary>
    /// A DropDown button opens its DropDownContextMenu under itself when clicked and draws an
    /// arrow at its right.
    /// </summary>
    public class UIButton : Button
    {
        private bool showFocusRectangle = true;
        private ToolTip toolTip;

        public VisualStyleManager VisualStyleManager { get; set; }
        public ButtonStyle ButtonStyle { get; set; }
        public UIContextMenu DropDownContextMenu { get; set; }

        public bool ShowFocusRectangle
        {
            get { return this.showFocusRectangle; }
            set { this.showFocusRectangle = value; }
        }

        /// <summary>
        /// Near, the only alignment, puts the text at the left.
        /// </summary>
        public TextAlignment TextHorizontalAlignment
        {
            set { this.TextAlign = ContentAlignment.MiddleLeft; }
        }

        /// <summary>
        /// Near, the only alignment, puts the image at the left.
        /// </summary>
        public ImageHorizontalAlignment ImageHorizontalAlignment
        {
            set { this.ImageAlign = ContentAlignment.MiddleLeft; }
        }

        public string ToolTipText
        {
            set
            {
                if (this.toolTip == null)
                    this.toolTip = new ToolTip();
                this.toolTip.SetToolTip(this, value);
            }
        }

        protected override bool ShowFocusCues
        {
            get { return this.showFocusRectangle && base.ShowFocusCues; }
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            if (this.ButtonStyle == ButtonStyle.DropDown && this.DropDownContextMenu != null)
                this.DropDownContextMenu.Open(this, new Point(0, this.Height));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (this.ButtonStyle == ButtonStyle.DropDown)
            {
                int x = this.Width - 12;
                int y = this.Height / 2 - 1;
                e.Graphics.FillPolygon(SystemBrushes.ControlText,
                    new Point[] { new Point(x, y), new Point(x + 7, y), new Point(x + 3, y + 4) });
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.toolTip != null)
                this.toolTip.Dispose();
            base.Dispose(disposing);
        }
    }
}
