using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Janus.Data;
using Janus.Windows.Common;
using Janus.Windows.UI.CommandBars;

namespace Janus.Windows.FilterEditor
{
    /// <summary>
    /// The filter editor control. A caller gives it the fields, sets or reads the condition tree in
    /// FilterCondition and hears of every change through ConditionChanged. The editor holds one
    /// root condition panel that spans its width, and scrolls to that panel's minimum size.
    /// </summary>
    public class FilterEditor : Panel, IJanusConditionPanel
    {
        private ConditionPanel rootPanel;
        private IJanusField[] fields = new IJanusField[0];
        private BuiltInTextList builtInTextList = new BuiltInTextList();
        private UICommandManager commandManager = new UICommandManager();
        private UIContextMenu fieldMenu = new UIContextMenu();

        public event EventHandler ConditionChanged;

        public FilterEditor()
        {
            this.AutoScroll = true;
            this.RowHeight = 32;
            this.AvailableLogicalOperators = AvailableLogicalOperators.And | AvailableLogicalOperators.AndNot
                | AvailableLogicalOperators.Or | AvailableLogicalOperators.OrNot
                | AvailableLogicalOperators.Xor | AvailableLogicalOperators.XorNot;
            this.FilterConditionOperators = true;
            this.ConditionFrameBorderColor = SystemColors.ControlDark;
            this.ConditionFrameBackColor = SystemColors.Window;
            this.fieldMenu.CommandManager = this.commandManager;
            this.FilterCondition = null;
        }

        /// <summary>
        /// Where true, a condition can compare its field with another field instead of a value.
        /// </summary>
        [DefaultValue(false)]
        public bool AllowFilterByFieldValue { get; set; }

        public AvailableLogicalOperators AvailableLogicalOperators { get; set; }

        /// <summary>
        /// Where true, the comparisons offered for a field fit its data type.
        /// </summary>
        [DefaultValue(true)]
        public bool FilterConditionOperators { get; set; }

        public Color ConditionFrameBorderColor { get; set; }
        public Color ConditionFrameBackColor { get; set; }

        /// <summary>
        /// The height of one condition row; its buttons are 9 pixels shorter.
        /// </summary>
        [DefaultValue(32)]
        public int RowHeight { get; set; }

        public VisualStyleManager VisualStyleManager { get; set; }

        public BuiltInTextList BuiltInTextList
        {
            get { return this.builtInTextList; }
        }

        /// <summary>
        /// The fields a condition can filter on. Each becomes one command of the field menu that
        /// every condition panel shares.
        /// </summary>
        public IJanusField[] Fields
        {
            get { return this.fields; }
            set
            {
                this.fields = value;
                this.fieldMenu.Commands.Clear();
                foreach (IJanusField field in value)
                {
                    UICommand command = new UICommand(field.Key, FieldText(field));
                    command.Tag = field;
                    this.fieldMenu.Commands.Add(command);
                }
            }
        }

        /// <summary>
        /// The root condition, or null for an empty filter. Setting it replaces the root panel:
        /// null gives the placeholder that offers to add a condition.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IJanusCondition FilterCondition
        {
            get { return this.rootPanel.FilterCondition; }
            set
            {
                this.SuspendLayout();
                if (this.rootPanel != null)
                {
                    this.rootPanel.MinimumSizeChanged -= new EventHandler(this.RootPanel_MinimumSizeChanged);
                    this.rootPanel.DisposeOperatorMenu();
                    this.rootPanel.Dispose();
                }
                this.rootPanel = new ConditionPanel(this, value, this.ClientSize.Width);
                this.rootPanel.Dock = DockStyle.Top;
                this.rootPanel.MinimumSizeChanged += new EventHandler(this.RootPanel_MinimumSizeChanged);
                this.Controls.Add(this.rootPanel);
                this.ResumeLayout();
                ((IJanusConditionPanel)this).InvalidateConditions();
            }
        }

        internal UIContextMenu FieldMenu
        {
            get { return this.fieldMenu; }
        }

        internal UICommandManager CommandManager
        {
            get { return this.commandManager; }
        }

        FilterEditor IJanusConditionPanel.FilterEditor
        {
            get { return this; }
        }

        /// <summary>
        /// Starts a new filter with an empty root condition.
        /// </summary>
        public void BuildFilter()
        {
            this.FilterCondition = new JanusCondition();
        }

        /// <summary>
        /// Lays the panels out again; the scroll size follows the root panel's MinimumSizeChanged.
        /// </summary>
        internal void UpdateConditions()
        {
            this.rootPanel.UpdateCriteria();
        }

        /// <summary>
        /// Also rebuilds the menus of the root panel, so changed texts and operators show.
        /// </summary>
        public override void Refresh()
        {
            if (this.rootPanel.FilterCondition != null)
                this.rootPanel.RefreshMenus();
            base.Refresh();
        }

        /// <summary>
        /// An empty display name falls back to the field key.
        /// </summary>
        internal static string FieldText(IJanusField field)
        {
            return field.DisplayName.Length > 0 ? field.DisplayName : field.Key;
        }

        void IJanusConditionPanel.OnChildConditionAdded(IJanusCondition condition)
        {
            ((IJanusConditionPanel)this).InvalidateConditions();
        }

        /// <summary>
        /// Only the root panel reports to the editor; removing it empties the filter.
        /// </summary>
        void IJanusConditionPanel.OnChildConditionRemoved(ConditionPanel fContainer)
        {
            this.FilterCondition = null;
            ((IJanusConditionPanel)this).OnConditionChanged();
        }

        void IJanusConditionPanel.OnConditionChanged()
        {
            if (this.ConditionChanged != null)
                this.ConditionChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// The root panel updates the layout on its next paint.
        /// </summary>
        void IJanusConditionPanel.InvalidateConditions()
        {
            this.rootPanel.needUpdate = true;
            this.rootPanel.Invalidate();
        }

        private void RootPanel_MinimumSizeChanged(object sender, EventArgs e)
        {
            this.AutoScrollMinSize = ((Control)sender).MinimumSize;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                this.fieldMenu.Dispose();
            base.Dispose(disposing);
        }
    }
}
