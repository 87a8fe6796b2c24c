/*
 * Presents a filter condition tree as nested table layouts. Row 0 of each panel holds one
 * condition's field button, comparison-operator button, up to two value editors, and add/remove
 * buttons. Each further row holds a wrapper with a logical-operator drop-down and a nested
 * ConditionPanel for one subcondition. Panels read shared settings (row height, built-in text, the
 * filter editor, visual style) up the IJanusConditionPanel owner chain and report edits upward
 * through OnConditionChanged and InvalidateConditions. Changing the field or operator rebuilds the
 * value editors, resizes columns, recomputes heights, and recalculates minimum sizes, which nested
 * panels push to their parents through MinimumSizeChanged. A panel built without a condition shows
 * a placeholder button that starts a new filter.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;
using System.ComponentModel;
using System.Security.Permissions;
using Janus.Windows.UI.CommandBars;
using Janus.Data;
using Janus.Windows.EditControls;
using System.Drawing.Design;
using System.Drawing.Printing;
using System.Runtime.InteropServices;
using Janus.Windows.Common;

namespace Janus.Windows.FilterEditor
{
	/// <summary>
	/// Each panel creates the child panels for its subconditions, passing itself as their owner,
	/// keys them by condition in conditionContainers, and disposes them when a child reports its
	/// removal.
	/// </summary>
	[ToolboxItem(false)]
	internal class ConditionPanel : TableLayoutPanel, IJanusConditionPanel
    {
        /// <summary>
        /// Parent in the condition tree. Most shared settings are read through it, and the
        /// constructor dereferences it at once, so it must be set before anything else runs.
        /// </summary>
        private IJanusConditionPanel owner;
        private UIButton btnField;
        private UIButton btnCriteria;
        private UIButton btnAdd;
        private UIButton btnRemove;
        private UIButton btnEmptyCondition;
        /// <summary>
        /// Maps each child IJanusCondition to the ConditionPanel that shows it.
        /// CreateConditionControl creates it on first use, so it stays null for a panel with no
        /// children; every loop over it checks for null first.
        /// </summary>
        private Hashtable conditionContainers;
        private BuiltInTextList builtInTextList;
        /// <summary>
        /// The three menus below are built on first access by their properties, or rebuilt by
        /// RefreshMenus. Each rebuild disposes the previous menu after unhooking its handler.
        /// </summary>
        private UIContextMenu operatorMenu;
        private UIContextMenu comparisonMenu;
        private UIContextMenu buttonMenu;

        /// <summary>
        /// Forwarded to the owner, so every panel in the tree uses the same row height as its root.
        /// </summary>
        int IJanusConditionPanel.RowHeight
        {
            get
            {
                return owner.RowHeight;
            }
        }

	    BuiltInTextList IJanusConditionPanel.BuiltInTextList {
            get {
                return owner.BuiltInTextList;
            }
	    }

        FilterEditor IJanusConditionPanel.FilterEditor
        {
            get
            {
                return owner.FilterEditor;
            }
        }

        /// <summary>
        /// Returns this panel's own condition, not the owner's. A child panel that reads its
        /// owner's FilterCondition therefore gets its parent condition, which RemoveCondition
        /// detaches it from.
        /// </summary>
        IJanusCondition IJanusConditionPanel.FilterCondition
	    {
	        get { return FilterCondition; }
	    }

	    /// <summary>
	    /// By this point CreateConditionControl has already built the child's row and the model
	    /// holds the new condition, so only the invalidation is passed up.
	    /// </summary>
	    void IJanusConditionPanel.OnChildConditionAdded(IJanusCondition condition)
        {

            owner.InvalidateConditions();
        }

        /// <summary>
        /// Called by a direct child's RemoveCondition. The child sits inside a wrapper panel, so
        /// the row is looked up from fContainer.Parent. Example: with rows 0 to 3 and the child in
        /// row 2, the wrapper in row 2 is disposed, RowCount drops to 3, row 2's style is removed,
        /// and the wrapper from row 3 moves to row 2. A panel that is not one of this panel's
        /// children skips all of this and only triggers invalidation.
        /// </summary>
        void IJanusConditionPanel.OnChildConditionRemoved(ConditionPanel fContainer)
        {
            if (conditionContainers != null && conditionContainers.ContainsValue(fContainer))
            {
                conditionContainers.Remove(fContainer.FilterCondition);
                int i = GetRow(fContainer.Parent);
                if (i != -1)
                {
                    this.SuspendLayout();
                    // Column 0 of the row holds the wrapper that spans all columns, so disposing
                    // it removes the operator button and the child panel from view together.
                    this.GetControlFromPosition(0, i).Dispose();

                    int n = this.RowCount;
                    this.RowCount -= 1;
                    this.RowStyles.Remove(RowStyles[i]);

                    // Each row below the removed one moves up by one so rows stay contiguous from
                    // zero; ReCalculate and DrawConnectorLines index rows 1..RowCount-1 and assume
                    // every one holds a wrapper panel.
                    for (int j = i + 1; j < n; j++)
                    {
                        Control cnt = this.GetControlFromPosition(0, j);
                        this.SetRow(cnt, j - 1);
                    }
                    fContainer.Dispose();
                    this.ResumeLayout(false);
                }
            }
            // Runs even when the panel was not found, so the owner chain is refreshed in either
            // case.
            owner.InvalidateConditions();
        }

        void IJanusConditionPanel.OnConditionChanged()
        {
            owner.OnConditionChanged();
        }

        void IJanusConditionPanel.InvalidateConditions()
        {
            owner.InvalidateConditions();
        }

        VisualStyleManager IJanusConditionPanel.VisualStyleManager
        {
            get
            {
                return owner != null ? owner.VisualStyleManager : null;
            }
        }

        /// <summary>
        /// Backing field for the MinimumSize override. It is assigned before MinimumSizeChanged is
        /// raised, so handlers that read MinimumSize already see the new value. The event fires
        /// only when the size actually changes.
        /// </summary>
        Size minimumSize = Size.Empty;
        public override Size MinimumSize
        {
            get
            {
                return minimumSize;
            }
            set
            {
                if (minimumSize != value)
                {
                    minimumSize = value;
                    OnMinimumSizeChanged(EventArgs.Empty);
                    base.MinimumSize = value;
                }
            }
        }

        /// <summary>
        /// Falls back to 17 pixels when no owner is set; otherwise the whole tree shares the
        /// owner's value.
        /// </summary>
        public int RowHeight
        {
            get
            {
                if (owner != null)
                    return owner.RowHeight;
                return 17;
            }
        }

        private UIContextMenu OperatorMenu
        {
            get
            {
                if (this.operatorMenu == null)
                    SetOperatorMenu();
                return this.operatorMenu;
            }
        }

        private UIContextMenu ComparisonMenu
        {
            get
            {
                if (this.comparisonMenu == null)
                    SetComparisonMenu();
                return this.comparisonMenu;
            }
        }

        private UIContextMenu ButtonMenu
        {
            get
            {
                if (this.buttonMenu == null)
                    SetButtonMenu();
                return this.buttonMenu;
            }
        }

        /// <summary>
        /// The order matters. The buttons and the eight column styles must exist before
        /// FilterCondition is assigned, because that setter runs RecreateCompareControls (which
        /// touches column styles 3 and 4) and UpdateSize (which sizes the buttons). Assigning the
        /// condition also builds nested panels for existing subconditions, recursively.
        /// SetComparisonMenu runs after that so the menu reflects the loaded field's type. Nested
        /// panels are created with width 0 and sized by docking instead.
        /// </summary>
        internal ConditionPanel(IJanusConditionPanel owner, IJanusCondition condition, int width)
        {
        	InitializeComponent();
			// The panel paints its own rounded frame and connector lines in OnPaint. Double
			// buffering with all painting in WM_PAINT avoids flicker, and ResizeRedraw repaints
			// the frame whenever the size changes.
			this.SetStyle(ControlStyles.UserPaint, true);
			this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
			this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.ResizeRedraw, true);
            this.owner = owner;
            this.builtInTextList = owner.BuiltInTextList;
            this.Width = width;
            this.Height = RowHeight;

            if (condition != null)
            {
                CreateButtonControls();
                allowFilterByFieldValue = owner.FilterEditor.AllowFilterByFieldValue;
                FilterCondition = condition;
                SetComparisonMenu();
                this.btnField.DropDownContextMenu = owner.FilterEditor.FieldMenu;
                // FieldMenu belongs to the filter editor and is shared by every panel. Each panel
                // subscribes here, FieldMenu_CommandClick filters by source button, and Dispose
                // unsubscribes.
                owner.FilterEditor.FieldMenu.CommandClick += new CommandEventHandler(FieldMenu_CommandClick);

            }
            else
                CreateControls();

        }

	    /// <summary>
	    /// Builds the placeholder button for a panel without a condition. Its click goes through
	    /// btnAdd_Click to AddCondition, which with no condition asks the filter editor to build a
	    /// new filter.
	    /// </summary>
	    private void CreateControls()
        {
            this.btnEmptyCondition = new UIButton();
            this.btnEmptyCondition.VisualStyleManager = this.owner.VisualStyleManager;
            this.btnEmptyCondition.ShowFocusRectangle = false;
            this.btnEmptyCondition.Margin = new Padding(7, 5, 3, 3);
            this.btnEmptyCondition.TextHorizontalAlignment = TextAlignment.Near;
            this.btnEmptyCondition.Image = DisplayHelper.ToSmallImage(ConditionImages.AddConditionImage);
            this.btnEmptyCondition.Text = builtInTextList[BuiltInText.EmptyConditionText];
            this.btnEmptyCondition.Click += new EventHandler(btnAdd_Click);
            // Text width plus 32 pixels leaves room for the image and padding. Example: text
            // measuring 120 pixels gives a 152-pixel button.
            int w = TextRenderer.MeasureText(builtInTextList[BuiltInText.EmptyConditionText],this.Font).Width + 32;
            this.btnEmptyCondition.Size = new Size(w, RowHeight - 9);
            this.Controls.Add(this.btnEmptyCondition);
	    }

	    /// <summary>
	    /// Creates the row-0 buttons and the layout they sit in. The add and remove buttons share
	    /// the 32-pixel width that UpdateSize later gives their columns.
	    /// </summary>
	    private void CreateButtonControls()
        {
            this.btnField = new UIButton();
            this.btnField.VisualStyleManager = this.owner.VisualStyleManager;
            this.btnField.Width = 91;
            this.btnField.ShowFocusRectangle = false;
            this.btnField.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.btnField.Margin = new Padding(3, 5, 3, 3);
            this.btnField.ButtonStyle = ButtonStyle.DropDown;
            this.btnField.TextHorizontalAlignment = TextAlignment.Near;
            this.btnCriteria = new UIButton();
            this.btnCriteria.VisualStyleManager = this.owner.VisualStyleManager;
            this.btnCriteria.Width = 94;
            this.btnCriteria.ShowFocusRectangle = false;
            this.btnCriteria.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.btnCriteria.Margin = new Padding(3, 5, 3, 3);
            this.btnCriteria.ButtonStyle = ButtonStyle.DropDown;
            this.btnCriteria.ImageHorizontalAlignment = ImageHorizontalAlignment.Near;
            this.btnAdd = new UIButton();
            this.btnAdd.VisualStyleManager = this.owner.VisualStyleManager;
            this.btnAdd.ShowFocusRectangle = false;
            this.btnAdd.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.btnAdd.Margin = new Padding(3, 5, 3, 3);
            this.btnAdd.Width = 32;
            this.btnAdd.Image = DisplayHelper.ToSmallImage(ConditionImages.AddConditionImage);
            this.btnAdd.ToolTipText = builtInTextList[BuiltInText.AddConditionTooltip];
            this.btnAdd.Click += new EventHandler(btnAdd_Click);
            this.btnRemove = new UIButton();

            this.btnRemove.VisualStyleManager = this.owner.VisualStyleManager;
            this.btnRemove.ShowFocusRectangle = false;
            this.btnRemove.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.btnRemove.Margin = new Padding(3, 5, 3, 3);
            this.btnRemove.Width = 32;
            this.btnRemove.Image = DisplayHelper.ToSmallImage(ConditionImages.RemoveConditionImage);
            this.btnRemove.ToolTipText = builtInTextList[BuiltInText.RemoveConditionTooltip];
            this.btnRemove.Click += new EventHandler(btnRemove_Click);

            // Column roles: 0 is a 3-pixel gutter where child wrappers start (they span all
            // columns); 1 is the field; 2 is the comparison operator; 3 and 4 are the first and
            // second value editors; 5 is add; 6 is remove; 7 takes the remaining width. The
            // 100-pixel widths are provisional, because UpdateSize overwrites columns 1 through 6.
            this.ColumnCount = 8;
            this.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 3));
            this.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 100));
            this.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 100));
            this.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 100));
            this.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 100));
            this.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 100));
            this.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 100));
            this.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            this.RowCount = 1;
            this.RowStyles.Add(new RowStyle(SizeType.Absolute, RowHeight));
            this.Controls.Add(this.btnField, 1, 0);
            btnField.VisualStyleManager = this.owner.VisualStyleManager;
            this.Controls.Add(this.btnCriteria, 2, 0);
            this.Controls.Add(this.btnAdd, 5, 0);
            this.Controls.Add(this.btnRemove, 6, 0);
        }

        bool allowFilterByFieldValue;
        /// <summary>
        /// A pending needUpdate is handled at paint time: the editor's UpdateConditions runs once
        /// and the flag is cleared. The frame is filled before the connector lines so the lines
        /// stay visible on top.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (needUpdate)
            {
                owner.FilterEditor.UpdateConditions();
                needUpdate = false;
            }
            this.DrawConditionFrame(e.Graphics);
            this.DrawConnectorLines(e.Graphics);
            if(FilterCondition == null)
                this.DrawEmptyConditionControl(e.Graphics);
        }

        /// <summary>
        /// CalculateMinimumSize converts child coordinates through the screen, which depends on
        /// where this panel sits. So it is recomputed when the panel is reparented; UpdateSize
        /// skips this step while there is no parent.
        /// </summary>
        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            this.CalculateMinimumSize();
        }

        /// <summary>
        /// Set from outside the panel; OnPaint consumes it on the next repaint.
        /// </summary>
        internal bool needUpdate;

	    /// <summary>
	    /// Replacing an existing field clears both values and both value fields on the condition,
	    /// so entries made for the old field are not carried over. When the previous field was
	    /// null, any values already on the condition are kept. condition.Field is updated before
	    /// SetComparisonMenu because the menu's operator list depends on the field's type.
	    /// RecreateCompareControls then builds fresh editors for that type.
	    /// </summary>
	    IJanusField field;
        [
        DefaultValue(null),
        ]
        public IJanusField Field
        {
            get { return this.field; }
            set
            {
                if (field != value)
                {
                    if (field != null)
                    {
                        condition.Value1 = null;
                        condition.Value2 = null;
                        condition.ValueField1 = null;
                        condition.ValueField2 = null;
                    }
                    field = value;
                    condition.Field = value;
                    SetComparisonMenu();
                    RecreateCompareControls();
                    UpdateSize();
                    UpdateDisplay();
                }
            }
        }

        /// <summary>
        /// Rules, traced. With no field the condition is invalid. With a first editor: a non-empty
        /// string is valid, "" is invalid, any other non-null value is valid, a null value with a
        /// ValueField is valid, and a null value with no ValueField is invalid. With no editor,
        /// only IsEmpty, NotIsEmpty, IsNull and NotIsNull are valid. The second editor is not
        /// inspected.
        /// </summary>
        public bool Valid
        {
            get
            {
                if (field != null)
                {
                    if (compareToControl1 != null)
                    {
                        if (compareToControl1.Value != null)
                        {
                            if (compareToControl1.Value is string)
                            {
                                string val = (string) compareToControl1.Value;
                                if (val.Length == 0)
                                    return false;
                            }
                            return true;
                        }
                        else if (compareToControl1.ValueField != null)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        switch (ConditionOperator)
                        {
                            case ConditionOperator.IsEmpty:
                            case ConditionOperator.NotIsEmpty:
                            case ConditionOperator.IsNull:
                            case ConditionOperator.NotIsNull:
                                return true;
                            default:
                                return false;
                        }
                    }
                }
                return false;
            }
        }

	    /// <summary>
	    /// Only a new non-null condition triggers a rebuild. The operator and field are copied
	    /// straight into their backing fields, bypassing their setters, so the condition's stored
	    /// values are not cleared and the menus are not rebuilt here. Value editors, child rows and
	    /// sizes follow from the copied state. This needs the row-0 buttons from
	    /// CreateButtonControls, since UpdateSize sets their heights and text.
	    /// </summary>
	    IJanusCondition condition;
        public IJanusCondition FilterCondition
        {
            get { return condition; }
            set
            {
                if (condition != value)
                {
                    condition = value;
                    if (condition != null)
                    {
                        conditionOperator = condition.ConditionOperator;
                        field = condition.Field;
                        RecreateCompareControls();
                        CreateChildControls();
                        UpdateSize();
                    }
                }
            }
        }

        /// <summary>
        /// Moving into or out of In or NotIn discards the first editor so that CreateCompareControl
        /// builds a new one. Example: Equal to GreaterThan keeps the editor and its entry; Equal to
        /// In, or In to NotIn, replaces it. The new operator is written through to the condition,
        /// so a condition must be set.
        /// </summary>
        ConditionOperator conditionOperator;
        public ConditionOperator ConditionOperator
        {
            get { return conditionOperator; }
            set
            {
                if (conditionOperator != value)
                {
                    if (conditionOperator == ConditionOperator.NotIn || conditionOperator == ConditionOperator.In)
                    {
                        CompareToControl1 = null;
                    }
                    else if (value == ConditionOperator.NotIn || value == ConditionOperator.In)
                    {
                        CompareToControl1 = null;
                    }
                    conditionOperator = value;
                    condition.ConditionOperator = value;
                    CreateCompareControl();
                    UpdateSize();
                    UpdateDisplay();
                }
            }
        }

        /// <summary>
        /// The constructor seeds this from the filter editor's AllowFilterByFieldValue when the
        /// panel has a condition.
        /// </summary>
        public bool AllowFilterByFieldValue
        {
            get { return this.allowFilterByFieldValue; }
            set
            {
                if (this.allowFilterByFieldValue != value)
                {
                    this.allowFilterByFieldValue = value;
                }
            }
        }

	    CompareToControl compareToControl1 = null;

        /// <summary>
        /// The panel owns its editor. Replacing it unhooks the old editor's ValueChanged and
        /// disposes it. A new editor goes into column 3, which widens to 150 pixels; null collapses
        /// column 3 to zero width. Assigning the current instance does nothing.
        /// </summary>
        public CompareToControl CompareToControl1
        {
            get { return this.compareToControl1; }
            set
            {
                if (compareToControl1 != value)
                {
                    if (compareToControl1 != null)
                    {
                        compareToControl1.ValueChanged -= compareToControl1_ValueChanged;
                        compareToControl1.Dispose();
                    }
                    compareToControl1 = value;
                    if (compareToControl1 != null)
                    {
                        compareToControl1.ValueChanged += compareToControl1_ValueChanged;

                        this.ColumnStyles[3].Width = 150;
                        this.Controls.Add(compareToControl1, 3, 0);
                    }
                    else
                    {
                        this.ColumnStyles[3].Width = 0;
                    }
                }
            }
        }

	    CompareToControl compareToControl2 = null;
        /// <summary>
        /// Same ownership rules as CompareToControl1, applied to the second editor in column 4.
        /// </summary>
        public CompareToControl CompareToControl2
        {
            get { return this.compareToControl2; }
            set
            {
                if (compareToControl2 != value)
                {
                    if (compareToControl2 != null)
                    {
                        compareToControl2.ValueChanged -= compareToControl2_ValueChanged;
                        compareToControl2.Dispose();
                    }

                    compareToControl2 = value;
                    if (compareToControl2 != null)
                    {
                        compareToControl2.ValueChanged += compareToControl2_ValueChanged;
                        this.ColumnStyles[4].Width = 150;
                        this.Controls.Add(compareToControl2, 4, 0);
                    }
                    else
                    {
                        this.ColumnStyles[4].Width = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Handles a child's MinimumSizeChanged. The child's minimum-size corner, measured from the
        /// child's own origin, is converted through screen coordinates into this panel's
        /// coordinates, and a 6-pixel margin is added. Example: a child at offset (80, 30) with
        /// minimum size 300x60 gives (386, 96). If both values exceed the current minimum, that
        /// becomes the new minimum directly; otherwise everything is recalculated. Either way, a
        /// changed minimum raises this panel's own event to its parent.
        /// </summary>
        internal void OnChildControlResized(object sender, EventArgs e)
        {
            ConditionPanel fc = sender as ConditionPanel;
            if (fc != null)
            {
                Point child = fc.PointToScreen(new Point(fc.MinimumSize.Width, fc.MinimumSize.Height));
                Point thisControl = this.PointToClient(child);
                int width = thisControl.X + 6;
                int height = thisControl.Y + 6;
                if (width > this.MinimumSize.Width)
                {
                    if (height > this.MinimumSize.Height)
                    {
                        this.MinimumSize = new Size(width, height);
                        return;
                    }
                }
                this.CalculateMinimumSize();
            }
        }

        /// <summary>
        /// Because every panel subscribes to the shared menu, each one acts only when the menu was
        /// opened from its own field button and the command's Tag is a field.
        /// </summary>
        void FieldMenu_CommandClick(object sender, CommandEventArgs e)
        {
            UIContextMenu menu = sender as UIContextMenu;
            UIButton btn = menu.SourceControl as UIButton;
            if (btn == this.btnField)
                if (e.Command.Tag is IJanusField)
                    Field = (IJanusField) e.Command.Tag;
        }

        /// <summary>
        /// The wrapper panels cover the child rows, so their mouse presses are forwarded here. A
        /// right click on a row's empty area then opens this panel's button menu.
        /// </summary>
        void Wrapper_MouseDown(object sender, MouseEventArgs e)
        {
            this.OnMouseDown(e);
        }

        void Wrapper_MouseUp(object sender, MouseEventArgs e)
        {
            this.OnMouseUp(e);
        }

        /// <summary>
        /// Any edit in either value editor can change Valid, so the condition's enabled state and
        /// display are refreshed.
        /// </summary>
        void compareToControl2_ValueChanged(object sender, EventArgs e)
        {
            this.UpdateDisplay();
        }

        void compareToControl1_ValueChanged(object sender, EventArgs e)
        {
            this.UpdateDisplay();
        }

        /// <summary>
        /// The keys match the commands created in SetButtonCommands.
        /// </summary>
        void ButtonMenu_CommandClick(object sender, CommandEventArgs e)
        {
            string key = e.Command.Key;
            if (key == "cmdAddCondition")
                AddCondition();
            else if (key == "cmdDelete")
                RemoveCondition();
        }

        /// <summary>
        /// Each comparison command carries its ConditionOperator in Tag. Assigning it through the
        /// property rebuilds the editors and sizes.
        /// </summary>
        void CriteriaMenu_CommandClick(object sender, CommandEventArgs e)
        {
            this.ConditionOperator = (ConditionOperator)e.Command.Tag;
        }

        /// <summary>
        /// One operator menu serves all child-row operator buttons of this panel. The button that
        /// opened it carries in its Tag the child condition it controls. Negated commands share the
        /// plain LogicalOperator tag and are distinguished by key. Example: choosing
        /// cmdLogicalOperatorOrNot on an And row sets Or with Negation true. UpdateCriteria then
        /// relays out because the button's label, and so its measured width, changes.
        /// </summary>
        void OperatorMenu_CommandClick(object sender, CommandEventArgs e)
        {
            UIContextMenu srcMenu = sender as UIContextMenu;
            if (srcMenu != null && srcMenu.SourceControl is UIButton)
            {
                UIButton srcControl = srcMenu.SourceControl as UIButton;
                IJanusCondition tag = srcControl.Tag as IJanusCondition;
                if (tag != null)
                {
                    LogicalOperator value = (LogicalOperator)e.Command.Tag;
                    bool negation = false;
                    if (e.Command.Key == "cmdLogicalOperatorAndNot"
                        || e.Command.Key == "cmdLogicalOperatorOrNot"
                        || e.Command.Key == "cmdLogicalOperatorXorNot")
                        negation = true;
                    if (value != tag.LogicalOperator || negation != tag.Negation)
                    {
                        tag.LogicalOperator = value;
                        tag.Negation = negation;
                        this.UpdateCriteria();
                        if (tag.Field != null)
                            this.UpdateDisplay();
                    }
                }
            }
        }

        void btnAdd_Click(object sender, EventArgs e)
        {
            AddCondition();
        }

        void btnRemove_Click(object sender, EventArgs e)
        {
            RemoveCondition();
        }

        /// <summary>
        /// For a nested panel, this detaches its condition from the parent condition. The owner's
        /// OnChildConditionRemoved then disposes this panel, so nothing should use it after that
        /// call. When the owner's condition is this same condition, the model is left unchanged and
        /// only the notification is sent.
        /// </summary>
        private void RemoveCondition()
        {
            if (owner.FilterCondition != FilterCondition)
                owner.FilterCondition.RemoveCondition(FilterCondition);
            this.owner.OnChildConditionRemoved(this);
        }

        /// <summary>
        /// With a condition, the model creates a subcondition, a new row and nested panel are built
        /// for it, and invalidation is passed up. The placeholder panel has no condition, so it
        /// asks the filter editor to build a filter instead.
        /// </summary>
        void AddCondition()
        {
            if (condition != null)
            {
                IJanusCondition newCondition = condition.AddCondition();
                CreateConditionControl(newCondition);
                ((IJanusConditionPanel)this).OnChildConditionAdded(newCondition);
                return;
            }
            this.owner.FilterEditor.BuildFilter();
        }

        /// <summary>
        /// Keeps the condition's Enabled flag in step with Valid, so incomplete conditions are
        /// switched off. Requires a non-null condition.
        /// </summary>
        internal void UpdateDisplay()
        {
            condition.Enabled = Valid;
            if (owner != null)
                owner.OnConditionChanged();
            Invalidate();
        }

        /// <summary>
        /// Works depth-first: children update before this panel. Their heights are therefore
        /// current when this panel's ReCalculate reads each child's Height for its row.
        /// </summary>
        internal void UpdateCriteria()
        {
            if (conditionContainers != null)
                foreach (ConditionPanel fc in conditionContainers.Values)
                {
                    fc.UpdateCriteria();
                }
            this.CalculateMinimumSize();
            UpdateSize();
        }

        /// <summary>
        /// Only this panel's menus are rebuilt. Children get a new layout through UpdateCriteria
        /// but keep their own menus.
        /// </summary>
        internal void RefreshMenus()
        {
            SetButtonMenu();
            SetOperatorMenu();
            SetComparisonMenu();
            UpdateCriteria();
        }

        /// <summary>
        /// Recurses into every child first, then unhooks and disposes this panel's operator menu.
        /// </summary>
        internal void DisposeOperatorMenu()
        {
            if (conditionContainers != null)
            {
                foreach (ConditionPanel fc in conditionContainers.Values)
                {
                    fc.DisposeOperatorMenu();
                }
            }
            if (this.operatorMenu != null)
            {
                this.operatorMenu.CommandClick -= OperatorMenu_CommandClick;
                this.operatorMenu.Dispose();
            }
        }

        /// <summary>
        /// Rebuilds the operator menu from the logical operators the filter editor allows.
        /// </summary>
        private void SetOperatorMenu()
        {
            if (this.operatorMenu != null)
            {
                this.operatorMenu.CommandClick -= OperatorMenu_CommandClick;
                this.operatorMenu.Dispose();
            }
            this.operatorMenu = new UIContextMenu();
            this.operatorMenu.CommandManager = this.owner.FilterEditor.CommandManager;
            this.SetLogicalOperatorCommands();
            this.operatorMenu.CommandClick += new CommandEventHandler(OperatorMenu_CommandClick);
            // This assigns comparisonMenu, not operatorMenu, to the comparison button; it is null
            // until SetComparisonMenu has run.
            this.btnCriteria.DropDownContextMenu = this.comparisonMenu;
        }

        private void SetButtonMenu()
        {
            if (this.buttonMenu != null)
            {
                this.buttonMenu.CommandClick -= ButtonMenu_CommandClick;
                this.buttonMenu.Dispose();
            }
            this.buttonMenu = new UIContextMenu();
            this.buttonMenu.CommandManager = this.owner.FilterEditor.CommandManager;
            SetButtonCommands();
            this.buttonMenu.CommandClick +=new CommandEventHandler(ButtonMenu_CommandClick);
        }

        /// <summary>
        /// The commands depend on the current field and operator, so this runs again after every
        /// field change.
        /// </summary>
        private void SetComparisonMenu()
        {

            if (this.comparisonMenu != null)
            {
                this.comparisonMenu.CommandClick -= CriteriaMenu_CommandClick;
                this.comparisonMenu.Dispose();
            }
            this.comparisonMenu = new UIContextMenu();
            this.comparisonMenu.CommandManager = this.owner.FilterEditor.CommandManager;
            this.SetComparisonCommands();
            this.comparisonMenu.CommandClick += new CommandEventHandler(CriteriaMenu_CommandClick);
            this.btnCriteria.DropDownContextMenu = this.comparisonMenu;
        }

        /// <summary>
        /// Delete is offered only when the panel has a condition; Add is always offered.
        /// </summary>
        private void SetButtonCommands()
        {
            UICommand uicommand = new UICommand("cmdAddCondition");
            uicommand.Text = builtInTextList[BuiltInText.AddCondition];
            this.buttonMenu.Commands.Add(uicommand);
            if (condition != null)
            {
                uicommand = new UICommand("cmdDelete");
                uicommand.Text = builtInTextList[BuiltInText.Delete];
                this.buttonMenu.Commands.Add(uicommand);
            }
        }

        /// <summary>
        /// Each allowed flag adds one command, in the order And, And Not, Or, Or Not, Xor, Xor Not.
        /// Example: And combined with OrNot gives two commands. Negated variants get their own key
        /// and a label built with the negation flag.
        /// </summary>
        private void SetLogicalOperatorCommands()
        {
            AvailableLogicalOperators aop = owner.FilterEditor.AvailableLogicalOperators;
            UICommand uicommand;
            if ((aop & AvailableLogicalOperators.And) != 0)
            {
                uicommand = new UICommand("cmdLogicalOperatorAnd",
                    DisplayHelper.ToLogicalOperatorString(LogicalOperator.And, false, this.builtInTextList));
                uicommand.Tag = LogicalOperator.And;
                this.operatorMenu.Commands.Add(uicommand);
            }
            if ((aop & AvailableLogicalOperators.AndNot) != 0)
            {
                uicommand = new UICommand("cmdLogicalOperatorAndNot",
                    DisplayHelper.ToLogicalOperatorString(LogicalOperator.And, true, this.builtInTextList));
                uicommand.Tag = LogicalOperator.And;
                this.operatorMenu.Commands.Add(uicommand);
            }
            if ((aop & AvailableLogicalOperators.Or) != 0)
            {
                uicommand = new UICommand("cmdLogicalOperatorOr",
                    DisplayHelper.ToLogicalOperatorString(LogicalOperator.Or, false, this.builtInTextList));
                uicommand.Tag = LogicalOperator.Or;
                this.operatorMenu.Commands.Add(uicommand);
            }
            if ((aop & AvailableLogicalOperators.OrNot) != 0)
            {
                uicommand = new UICommand("cmdLogicalOperatorOrNot",
                    DisplayHelper.ToLogicalOperatorString(LogicalOperator.Or, true, this.builtInTextList));
                uicommand.Tag = LogicalOperator.Or;
                this.operatorMenu.Commands.Add(uicommand);
            }
            if ((aop & AvailableLogicalOperators.Xor) != 0)
            {
                uicommand = new UICommand("cmdLogicalOperatorXor",
                    DisplayHelper.ToLogicalOperatorString(LogicalOperator.Xor, false, this.builtInTextList));
                uicommand.Tag = LogicalOperator.Xor;
                this.operatorMenu.Commands.Add(uicommand);
            }
            if ((aop & AvailableLogicalOperators.XorNot) != 0)
            {
                uicommand = new UICommand("cmdLogicalOperatorXorNot",
                    DisplayHelper.ToLogicalOperatorString(LogicalOperator.Xor, true, this.builtInTextList));
                uicommand.Tag = LogicalOperator.Xor;
                this.operatorMenu.Commands.Add(uicommand);
            }
        }

        /// <summary>
        /// A field compared as a string is treated as String. The shortened list applies only when
        /// the editor's FilterConditionOperators is true and the type is not Object, String or
        /// Char. Numeric and date types get 13 operators; Boolean drops the five range operators
        /// and gets 8. The current operator is appended if it is missing, so it stays selectable.
        /// Otherwise, including when there is no field, every ConditionOperator value is listed.
        /// </summary>
        private void SetComparisonCommands()
        {
            ArrayList opList = new ArrayList();
            TypeCode tc = TypeCode.Object;
            if (this.Field != null)
            {
                tc = Field.DataTypeCode;
                if (Field.CompareTarget == CompareTarget.String)
                    tc = TypeCode.String;
            }
            if (this.owner.FilterEditor.FilterConditionOperators == true && tc != TypeCode.Object &&
                tc != TypeCode.String && tc != TypeCode.Char)
            {

                if (tc != TypeCode.Boolean)
                {
                    opList.Add(ConditionOperator.Between);
                    opList.Add(ConditionOperator.GreaterThan);
                    opList.Add(ConditionOperator.LessThan);
                    opList.Add(ConditionOperator.GreaterThanOrEqualTo);
                    opList.Add(ConditionOperator.LessThanOrEqualTo);
                }
                opList.Add(ConditionOperator.Equal);
                opList.Add(ConditionOperator.NotEqual);
                opList.Add(ConditionOperator.IsNull);
                opList.Add(ConditionOperator.NotIsNull);
                opList.Add(ConditionOperator.IsEmpty);
                opList.Add(ConditionOperator.NotIsEmpty);
                opList.Add(ConditionOperator.In);
                opList.Add(ConditionOperator.NotIn);

                if (!opList.Contains(condition.ConditionOperator))
                    opList.Add(condition.ConditionOperator);
            }
            else
            {
                foreach (ConditionOperator cc in Enum.GetValues(typeof(ConditionOperator)))
                {
                    opList.Add(cc);
                }
            }
            foreach (ConditionOperator cc in opList)
            {
                UICommand uic = new UICommand(conditionOperator.ToString(), DisplayHelper.ToConditionOperatorString(cc, this.builtInTextList));
                // CriteriaMenu_CommandClick reads the operator from Tag, not from the command key.
                uic.Tag = cc;
                this.comparisonMenu.Commands.Add(uic);
            }
        }

        /// <summary>
        /// Unlike RecreateCompareControls, existing editors are kept where they are still needed, so
        /// entered values survive a change of operator within the same family. Operators not listed
        /// under a case leave the editors as they are.
        /// </summary>
        private void CreateCompareControl()
        {
            // With no field there is no type for an editor, so both editors are removed.
            if (Field == null)
            {
                this.CompareToControl1 = null;
                CompareToControl2 = null;
                return;
            }
            TypeCode tc = Field.DataTypeCode;
            if (Field.CompareTarget == CompareTarget.String)
                tc = TypeCode.String;
            switch (conditionOperator)
            {
                default:
                    break;
                case ConditionOperator.BeginsWith:
                case ConditionOperator.EndsWith:
                case ConditionOperator.Contains:
                case ConditionOperator.NotContains:
                    // The existing first editor is kept with its entry; only the second one is
                    // dropped.
                    if (CompareToControl1 == null)
                        this.CompareToControl1 = new CompareToControl(this.owner.FilterEditor, this.condition, tc, EditFilterValue.Value1);
                    CompareToControl2 = null;
                    break;
                // Range operators need two editors, bound to Value1 and Value2 of the condition.
                case ConditionOperator.Between:
                case ConditionOperator.NotBetween:
                    if (CompareToControl1 == null)
                        this.CompareToControl1 = new CompareToControl(this.owner.FilterEditor, this.condition, tc, EditFilterValue.Value1);
                    if (CompareToControl2 == null)
                        this.CompareToControl2 = new CompareToControl(this.owner.FilterEditor, this.condition, tc, EditFilterValue.Value2);
                    break;
                case ConditionOperator.Equal:
                case ConditionOperator.NotEqual:
                case ConditionOperator.LessThan:
                case ConditionOperator.LessThanOrEqualTo:
                case ConditionOperator.GreaterThan:
                case ConditionOperator.GreaterThanOrEqualTo:
                    if (CompareToControl1 == null)
                        this.CompareToControl1 = new CompareToControl(this.owner.FilterEditor, this.condition, tc, EditFilterValue.Value1);
                    CompareToControl2 = null;
                    break;
                case ConditionOperator.In:
                case ConditionOperator.NotIn:
                    if (CompareToControl1 == null)
                        this.CompareToControl1 = new CompareToControl(this.owner.FilterEditor, this.condition, tc, EditFilterValue.Value1);
                    CompareToControl2 = null;
                    break;
                // These operators take no value, so both editors are removed and their columns
                // collapse.
                case ConditionOperator.IsEmpty:
                case ConditionOperator.NotIsEmpty:
                case ConditionOperator.IsNull:
                case ConditionOperator.NotIsNull:
                    CompareToControl1 = null;
                    CompareToControl2 = null;
                    break;
            }
        }

        /// <summary>
        /// Adds one row per subcondition already in the model, in the order of
        /// condition.Conditions.
        /// </summary>
        private void CreateChildControls()
        {
            if (condition.Conditions.Count > 0)
            {
                foreach (IJanusCondition subcondition in condition.Conditions)
                {
                    this.CreateConditionControl(subcondition);
                }
            }
        }

        /// <summary>
        /// The parameter shadows the condition field and refers to the child's condition. The
        /// wrapper's first column is the label width plus 45 pixels; for example, a 40-pixel label
        /// gives 85. The operator button's Tag links it to its condition for
        /// OperatorMenu_CommandClick. The child's constructor has already sized it, so its Height
        /// is valid when the row height is set. Hashtable.Add throws if the same condition is added
        /// twice.
        /// </summary>
        private void CreateConditionControl(IJanusCondition condition)
        {
            if (conditionContainers == null)
                this.conditionContainers = new Hashtable();
            RowCount += 1;
            this.RowStyles.Add(new RowStyle(SizeType.Absolute, RowHeight));
            TransparentTableLayoutPanel tl = new TransparentTableLayoutPanel();
            tl.Margin = new Padding(0);
            tl.Dock = DockStyle.Fill;
            tl.MouseDown += Wrapper_MouseDown;
            tl.MouseUp += Wrapper_MouseUp;
            int operatorWidth = TextRenderer.MeasureText(DisplayHelper.ToLogicalOperatorString(condition.LogicalOperator,
                condition.Negation, this.builtInTextList), this.Font).Width + 45;
            tl.ColumnCount = 2;
            tl.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, operatorWidth));
            tl.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            this.Controls.Add(tl, 0, RowCount - 1);
            this.SetColumnSpan(tl, ColumnCount);
            UIButton operatorButton = new UIButton();
            operatorButton.VisualStyleManager = this.owner.VisualStyleManager;
            operatorButton.Text = DisplayHelper.ToLogicalOperatorString(condition.LogicalOperator, condition.Negation, this.builtInTextList);
            operatorButton.TextHorizontalAlignment = TextAlignment.Near;
            operatorButton.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            operatorButton.ButtonStyle = ButtonStyle.DropDown;
            operatorButton.Height = RowHeight - 9;
            operatorButton.Margin = new Padding(20, 5, 0, 0);
            operatorButton.DropDownContextMenu = this.OperatorMenu;
            operatorButton.Tag = condition;
            operatorButton.ShowFocusRectangle = false;
            tl.Controls.Add(operatorButton, 0, 0);
            ConditionPanel fc = new ConditionPanel(this, condition, 0);
            this.conditionContainers.Add(condition, fc);
            fc.Margin = new Padding(3, 0, 3, 0);
            fc.Dock = DockStyle.Top;
            fc.MinimumSizeChanged += OnChildControlResized;
            tl.Controls.Add(fc, 1, 0);
            this.RowStyles[RowCount - 1].Height = fc.Height + 3;
        }

        /// <summary>
        /// A right click anywhere on the panel, or on a forwarded wrapper, shows the add/delete
        /// menu.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.Button == MouseButtons.Right)
            {
                this.ButtonMenu.Show(this);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            this.Focus();
        }

        /// <summary>
        /// Text is inset 8 pixels on each side, centred vertically, and cut with an ellipsis if it
        /// does not fit.
        /// </summary>
        private void DrawEmptyConditionControl(Graphics g)
        {
            TextFormatFlags tff = TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter;
            Rectangle r = this.ClientRectangle;
            r.Inflate(-8, 0);
            TextRenderer.DrawText(g, this.owner.BuiltInTextList[BuiltInText.EmptyConditionText], this.Font,
                    r,
                    SystemColors.ControlText, tff);
        }

        /// <summary>
        /// Draws a tree connector from below row 0 to each child row. Each segment runs down the
        /// left gutter, then 12 pixels right at the level of the child's first line. Trace with
        /// RowHeight 26 and a 40-pixel row 1: left 10, top 21, pos 26. Row 1 gives bside
        /// 26+13+3=42, so lines run from y 21 to 42 and from x 10 to 22. Then pos becomes 66 and
        /// row 2 starts from y 42.
        /// </summary>
        private void DrawConnectorLines(Graphics g)
        {
            if (this.condition != null && condition.Conditions.Count > 0)
            {
                int left = this.ClientRectangle.Left + 10;
                int top = RowHeight - 5;
                int pos = (int)(RowStyles[0]).Height;
                Pen penBorder = new Pen(owner.FilterEditor.ConditionFrameBorderColor);
                for (int i = 1; i < RowCount; i++)
                {
                    int bside = pos + (RowHeight / 2) + 3;
                    g.DrawLine(penBorder, left, top, left, bside);
                    g.DrawLine(penBorder, left, bside, left + 12, bside);
                    pos += (int)(RowStyles[i]).Height;
                    top = bside;
                }
                penBorder.Dispose();
            }
        }

        private void DrawConditionFrame(Graphics g)
        {
            int radius = 5;
            int left = this.ClientRectangle.Left;
            int right = this.ClientRectangle.Right - 1;
            int top = this.ClientRectangle.Top;
            int bottom = this.ClientRectangle.Bottom - 1;
            // A rounded rectangle with a 5-pixel corner radius traced clockwise from the top edge.
            GraphicsPath gp = new GraphicsPath();
            gp.AddLine(left + radius, top, right - radius, top);
            gp.AddArc(right - (radius * 2), top, radius * 2, radius * 2, -90, 90);
            gp.AddLine(right, top + radius, right, bottom - radius);
            gp.AddArc(right - (radius * 2), bottom - (radius * 2), radius * 2, radius * 2, 0, 90);
            gp.AddLine(right - radius, bottom, left + radius, bottom);
            gp.AddArc(left, bottom - (radius * 2), radius * 2, radius * 2, 90, 90);
            gp.AddLine(left, bottom - radius, left, top + radius);
            gp.AddArc(left, top, radius * 2, radius * 2, 180, 90);
            gp.CloseFigure();
            Pen pe = new Pen(this.owner.FilterEditor.ConditionFrameBorderColor);
            Brush br = new SolidBrush(this.owner.FilterEditor.ConditionFrameBackColor);

            // The fill is drawn without antialiasing and only the outline with it. The previous
            // mode is restored so DrawConnectorLines, which runs next, is unaffected.
            SmoothingMode oldSmoothing = g.SmoothingMode;
            g.FillPath(br, gp);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.DrawPath(pe, gp);
            g.SmoothingMode = oldSmoothing;
            gp.Dispose();
            pe.Dispose();
            br.Dispose();
        }

        /// <summary>
        /// Unlike CreateCompareControl, every operator that needs a value gets brand-new editors.
        /// The setters dispose the old ones, so entered values are dropped. Used when the field or
        /// the whole condition changes.
        /// </summary>
        private void RecreateCompareControls()
        {
            if (this.Field == null)
            {
                CompareToControl1 = null;
                this.CompareToControl2 = null;
                return;
            }
            TypeCode tc = Field.DataTypeCode;
            if (Field.CompareTarget == CompareTarget.String)
                tc = TypeCode.String;
            switch (conditionOperator)
            {
                default:
                    break;
                case ConditionOperator.BeginsWith:
                case ConditionOperator.EndsWith:
                case ConditionOperator.Contains:
                case ConditionOperator.NotContains:
                    this.CompareToControl1 = new CompareToControl(this.owner.FilterEditor, this.condition, tc, EditFilterValue.Value1);
                    CompareToControl2 = null;
                    break;
                case ConditionOperator.Between:
                case ConditionOperator.NotBetween:
                    this.CompareToControl1 = new CompareToControl(this.owner.FilterEditor, this.condition, tc, EditFilterValue.Value1);
                    CompareToControl2 = new CompareToControl(this.owner.FilterEditor, this.condition, tc, EditFilterValue.Value2);
                    break;
                case ConditionOperator.Equal:
                case ConditionOperator.NotEqual:
                case ConditionOperator.LessThan:
                case ConditionOperator.LessThanOrEqualTo:
                case ConditionOperator.GreaterThan:
                case ConditionOperator.GreaterThanOrEqualTo:
                    this.CompareToControl1 = new CompareToControl(this.owner.FilterEditor, this.condition, tc, EditFilterValue.Value1);
                    CompareToControl2 = null;
                    break;
                case ConditionOperator.In:
                case ConditionOperator.NotIn:
                    this.CompareToControl1 = new CompareToControl(this.owner.FilterEditor, this.condition, tc, EditFilterValue.Value1);
                    CompareToControl2 = null;
                    break;
                case ConditionOperator.IsEmpty:
                case ConditionOperator.NotIsEmpty:
                case ConditionOperator.IsNull:
                case ConditionOperator.NotIsNull:
                    CompareToControl1 = null;
                    CompareToControl2 = null;
                    break;
            }
        }

        /// <summary>
        /// Sets this panel's height to RowHeight plus each child row's height plus 3. Example:
        /// RowHeight 26 with children 26 and 55 high gives 26+29+58=113. Each row style and
        /// operator label is updated along the way.
        /// </summary>
        private void ReCalculate()
        {
            int top = RowHeight;
            if (RowCount > 1)
            {
                for (int i = 1; i < RowCount; i++)
                {
                    // The cast assumes every row after row 0 holds a wrapper panel whose column 1
                    // is a ConditionPanel.
                    TableLayoutPanel tl = (TableLayoutPanel)this.GetControlFromPosition(0, i);
                    ConditionPanel fc = (ConditionPanel)tl.GetControlFromPosition(1, 0);
                    string s = DisplayHelper.ToLogicalOperatorString(fc.FilterCondition.LogicalOperator, fc.FilterCondition.Negation, this.builtInTextList);
                    int w = TextRenderer.MeasureText(s, this.Font).Width + 45;
                    tl.ColumnStyles[0].Width = w;
                    UIButton lo = (UIButton)tl.GetControlFromPosition(0, 0);                    
                    lo.Text = s;
                    // RefreshMenus replaces the operator menu, so each button is pointed at the
                    // current one.
                    lo.DropDownContextMenu = this.OperatorMenu;
                    this.RowStyles[i].Height = fc.Height + 3;
                    lo.Height = RowHeight - 9;
                    top += fc.Height + 3;
                }
            }
            this.Height = top;
        }

        /// <summary>
        /// Does nothing for the placeholder panel. Column widths follow the measured text plus 32
        /// pixels; for example, a field name measuring 35 pixels gives a 67-pixel column. A field
        /// with an empty DisplayName shows its Key, and no field shows the choose-field prompt.
        /// Value columns are 150 or 0 depending on whether an editor exists. The minimum size is
        /// recomputed only when parented, because it needs coordinate conversion.
        /// </summary>
        private void UpdateSize()
        {
            if (condition == null)
            return;
            RowStyles[0].Height = RowHeight;
            btnField.Height = RowHeight - 9;
            btnCriteria.Height = RowHeight - 9;
            btnAdd.Height = RowHeight - 9;
            
            string s;
            if (Field != null)
            {
                if (Field.DisplayName.Length > 0)
                    s = Field.DisplayName;
                else
                    s = Field.Key;
            }
            else
                s = this.builtInTextList[BuiltInText.ChooseFieldText];
            btnField.Text = s;
            int w = TextRenderer.MeasureText(s, this.Font).Width + 32;
            ColumnStyles[1].Width = w;
            string c = DisplayHelper.ToConditionOperatorString(conditionOperator, this.builtInTextList);
            w = TextRenderer.MeasureText(c, this.Font).Width + 32 ;
            ColumnStyles[2].Width = w;
            btnCriteria.Text = c;
            if (compareToControl1 == null)

                ColumnStyles[3].Width = 0;
            else
                ColumnStyles[3].Width = 150;

            if (compareToControl2 == null)
                ColumnStyles[4].Width = 0;
            else
                ColumnStyles[4].Width = 150;
            ColumnStyles[5].Width = 32;
            ColumnStyles[6].Width = 32;
            ReCalculate();
            if (this.Parent != null)
                CalculateMinimumSize();
        }

        /// <summary>
        /// Recursive sum: RowHeight plus, for each child, the child's own total plus 3. Example:
        /// RowHeight 26 with one child that has one grandchild: the child totals 26+26+3=55, and
        /// this panel 26+55+3=84.
        /// </summary>
        private int TotalChildHeight()
        {
            int h = RowHeight;
            if (conditionContainers != null)
            {
                foreach (ConditionPanel child in conditionContainers.Values)
                {
                    h += child.TotalChildHeight() + 3;
                }
            }
            return h;
        }

        /// <summary>
        /// Sums every column except the last, which is percent-sized, then adds 3. Example after
        /// UpdateSize: 3+67+80+150+0+32+32+3 = 367. A placeholder panel has no columns and returns
        /// 0.
        /// </summary>
        private int TotalChildWidth()
        {
            if (ColumnCount > 0)
            {
                int lastColumn = ColumnCount - 1;
                int width = 0;
                for (int i = 0; i < lastColumn; i++)
                {
                    width += (int)(ColumnStyles[i]).Width;
                }
                return width + 3;
            }
            return 0;
        }

        /// <summary>
        /// Width is the larger of this panel's own columns and each child's converted right edge
        /// plus 6. Height comes from TotalChildHeight. Assigning MinimumSize raises
        /// MinimumSizeChanged when the value changes, which lets the parent's OnChildControlResized
        /// carry the change up the tree.
        /// </summary>
        internal void CalculateMinimumSize()
        {
            int minWidth = TotalChildWidth();
            int minHeight = TotalChildHeight();
            if (conditionContainers != null)
            {
                foreach (ConditionPanel fc in conditionContainers.Values)
                {
                    Point child = fc.PointToScreen(new Point(fc.MinimumSize.Width, fc.Top));
                    Point thisControl = this.PointToClient(child);
                    int width = thisControl.X + 6;
                    if (width > minWidth)
                        minWidth = width;
                }
            }
            MinimumSize = new Size(minWidth, minHeight);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
                // Removes this panel's handler from the editor's shared field menu, so the menu no
                // longer calls into a disposed panel. Removing a handler that was never added, as
                // for the placeholder panel, has no effect.
                owner.FilterEditor.FieldMenu.CommandClick -= new CommandEventHandler(FieldMenu_CommandClick);
            }
            base.Dispose(disposing);
        }

        private IContainer components;

        private void InitializeComponent()
        {
            base.SuspendLayout();
            base.ResumeLayout(false);
        }
        
        
        /// <summary>
        /// Key object for this event's entry in the control's Events handler list.
        /// </summary>
        static readonly object MinimumSizeChangedHandler = new object();
		[Category("Mouse")]
        public event EventHandler MinimumSizeChanged 
        {
            add
            {
                Events.AddHandler(MinimumSizeChangedHandler, value);
            }
            remove
            {
                Events.RemoveHandler(MinimumSizeChangedHandler, value);
            }
        }

        /// <summary>
        /// Raised from the MinimumSize setter after the backing field changes but before
        /// base.MinimumSize is updated.
        /// </summary>
        internal virtual void OnMinimumSizeChanged(EventArgs e)
        {
            EventHandler handler = (EventHandler)(Events[MinimumSizeChangedHandler]);
            if (handler != null) handler(this, e);
        }
	}
}
