// Stand-in for the outside library's Janus.Windows.UI.CommandBars namespace: commands and a
// context menu built on the WinForms ContextMenuStrip, with only the members the filter editor
// calls.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Janus.Windows.UI.CommandBars
{
    public delegate void CommandEventHandler(object sender, CommandEventArgs e);

    public class CommandEventArgs : EventArgs
    {
        public CommandEventArgs(UICommand command)
        {
            this.Command = command;
        }

        public UICommand Command { get; private set; }
    }

    public class UICommand
    {
        public UICommand(string key)
        {
            this.Key = key;
        }

        public UICommand(string key, string text)
        {
            this.Key = key;
            this.Text = text;
        }

        public string Key { get; private set; }
        public string Text { get; set; }
        public object Tag { get; set; }
    }

    /// <summary>
    /// The owner of the menus that share it; this stand-in keeps no commands of its own.
    /// </summary>
    public class UICommandManager : Component
    {
    }

    /// <summary>
    /// The menu shows one item per command, built each time it opens, and clicking an item raises
    /// CommandClick with that command.
    /// </summary>
    public class UIContextMenu : ContextMenuStrip
    {
        private ArrayList commands = new ArrayList();
        private Control sourceControl;

        public event CommandEventHandler CommandClick;

        public UICommandManager CommandManager { get; set; }

        public ArrayList Commands
        {
            get { return this.commands; }
        }

        /// <summary>
        /// The control the menu was last opened from.
        /// </summary>
        public new Control SourceControl
        {
            get { return this.sourceControl; }
        }

        /// <summary>
        /// Opens the menu at the mouse pointer.
        /// </summary>
        public void Show(Control control)
        {
            this.Open(control, control.PointToClient(Control.MousePosition));
        }

        internal void Open(Control control, Point position)
        {
            this.sourceControl = control;
            this.Items.Clear();
            foreach (UICommand command in this.commands)
            {
                ToolStripItem item = this.Items.Add(command.Text);
                item.Tag = command;
                item.Click += new EventHandler(this.Item_Click);
            }
            base.Show(control, position);
        }

        private void Item_Click(object sender, EventArgs e)
        {
            if (this.CommandClick != null)
                this.CommandClick(this, new CommandEventArgs((UICommand)((ToolStripItem)sender).Tag));
        }
    }
}
