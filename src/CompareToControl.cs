/*
 * Before it subscribes to TextChanged, the constructor picks either the first or the second value
 * pair of the condition and shows the field's text or the value's text. Each edit then replaces
 * the value and the field reference together through Write, so after an edit at most one of them
 * is non-null. Field picks arrive through the editor's shared FieldMenu, are filtered by the
 * menu's SourceControl, and the subscription is removed in Dispose.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;
using Janus.Data;
using Janus.Windows.EditControls;
using Janus.Windows.UI.CommandBars;

namespace Janus.Windows.FilterEditor
{
    /// <summary>
    /// Edits the first or the second value of a condition, as EditFilterValue says. Typed text
    /// becomes a value of the given type, or under In and NotIn an array of them from a
    /// comma-separated list; text that does not convert gives null. Where the editor allows
    /// filtering by field value, a drop-down button picks one of the editor's fields instead.
    /// Every change is written to the condition before ValueChanged is raised.
    /// </summary>
    [ToolboxItem(false)]
    internal class CompareToControl : Control
    {
        /// <summary>
        /// The editor is kept so that Dispose can unsubscribe from its FieldMenu.
        /// </summary>
        private FilterEditor editor;
        private IJanusCondition condition;
        private TypeCode type;
        private EditFilterValue which;
        /// <summary>
        /// This is read once, so a later change of operator on the condition does not switch how
        /// this control parses.
        /// </summary>
        private bool list;
        private TextBox textBox;
        private UIButton btnField;
        private object value;
        private IJanusField valueField;

        public event EventHandler ValueChanged;

        internal CompareToControl(FilterEditor editor, IJanusCondition condition, TypeCode type, EditFilterValue which)
        {
            this.editor = editor;
            this.condition = condition;
            this.type = type;
            this.which = which;
            this.list = condition.ConditionOperator == ConditionOperator.In
                || condition.ConditionOperator == ConditionOperator.NotIn;
            this.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.Margin = new Padding(3, 5, 3, 3);
            // With the default RowHeight of 32, the control is 23 pixels high.
            this.Height = editor.RowHeight - 9;
            this.textBox = new TextBox();
            this.textBox.Dock = DockStyle.Fill;
            this.Controls.Add(this.textBox);
            if (editor.AllowFilterByFieldValue)
            {
                this.btnField = new UIButton();
                this.btnField.VisualStyleManager = editor.VisualStyleManager;
                this.btnField.ShowFocusRectangle = false;
                this.btnField.ButtonStyle = ButtonStyle.DropDown;
                this.btnField.Dock = DockStyle.Right;
                this.btnField.Width = 20;
                this.btnField.DropDownContextMenu = editor.FieldMenu;
                // Every value editor that has a button hears every click on this shared menu.
                editor.FieldMenu.CommandClick += new CommandEventHandler(this.FieldMenu_CommandClick);
                this.Controls.Add(this.btnField);
            }
            if (which == EditFilterValue.Value1)
            {
                this.value = condition.Value1;
                this.valueField = condition.ValueField1;
            }
            else
            {
                this.value = condition.Value2;
                this.valueField = condition.ValueField2;
            }
            if (this.valueField != null)
                this.textBox.Text = FilterEditor.FieldText(this.valueField);
            else
                this.textBox.Text = ToText(this.value);
            // The handler is attached only after the initial text is set. Otherwise setting Text
            // would parse a field's name as a value, clear ValueField and write that back to the
            // condition.
            this.textBox.TextChanged += new EventHandler(this.TextBox_TextChanged);
        }

        public object Value
        {
            get { return this.value; }
        }

        public IJanusField ValueField
        {
            get { return this.valueField; }
        }

        private static string ToText(object value)
        {
            Array items = value as Array;
            if (items == null)
                return Convert.ToString(value, CultureInfo.CurrentCulture);
            string[] texts = new string[items.Length];
            for (int i = 0; i < items.Length; i++)
                texts[i] = Convert.ToString(items.GetValue(i), CultureInfo.CurrentCulture);
            // {1, 2, 3} gives "1, 2, 3", which ParseList splits on commas and trims back into the
            // same items.
            return string.Join(", ", texts);
        }

        private object Parse(string text)
        {
            // Text is kept untrimmed, and empty text gives "" rather than null.
            if (this.type == TypeCode.String)
                return text;
            try
            {
                // For Int32, "12" gives 12, while "abc" or empty text raises FormatException and
                // "99999999999" raises OverflowException, so both of those give null. Dates and
                // decimals follow the current culture.
                return Convert.ChangeType(text, this.type, CultureInfo.CurrentCulture);
            }
            catch (FormatException)
            {
                return null;
            }
            catch (InvalidCastException)
            {
                return null;
            }
            catch (OverflowException)
            {
                return null;
            }
        }

        /// <summary>
        /// An empty list, or one with an item that does not convert, gives null.
        /// </summary>
        private object ParseList(string text)
        {
            // Text made only of blanks counts as an empty list.
            if (text.Trim().Length == 0)
                return null;
            string[] items = text.Split(',');
            object[] values = new object[items.Length];
            for (int i = 0; i < items.Length; i++)
            {
                // For Int32, "1, x" fails at x, so the whole list is null. For String, "a, ,b"
                // keeps "" as its middle item, since empty text is not null.
                values[i] = this.Parse(items[i].Trim());
                if (values[i] == null)
                    return null;
            }
            return values;
        }

        private void TextBox_TextChanged(object sender, EventArgs e)
        {
            // Typing drops any field that was picked.
            this.valueField = null;
            this.value = this.list ? this.ParseList(this.textBox.Text) : this.Parse(this.textBox.Text);
            this.Write();
        }

        /// <summary>
        /// The field menu is the editor's shared one; only a field picked from this editor's own
        /// button counts here.
        /// </summary>
        private void FieldMenu_CommandClick(object sender, CommandEventArgs e)
        {
            if (((UIContextMenu)sender).SourceControl == this.btnField && e.Command.Tag is IJanusField)
            {
                this.valueField = (IJanusField)e.Command.Tag;
                // Picking a field clears the value, keeping the pair exclusive.
                this.value = null;
                // The handler is detached here so that showing the field's name does not parse it
                // as a value.
                this.textBox.TextChanged -= new EventHandler(this.TextBox_TextChanged);
                // This is the command text, which FilterEditor sets from FieldText.
                this.textBox.Text = e.Command.Text;
                this.textBox.TextChanged += new EventHandler(this.TextBox_TextChanged);
                this.Write();
            }
        }

        private void Write()
        {
            if (this.which == EditFilterValue.Value1)
            {
                this.condition.Value1 = this.value;
                this.condition.ValueField1 = this.valueField;
            }
            else
            {
                this.condition.Value2 = this.value;
                this.condition.ValueField2 = this.valueField;
            }
            // The event is raised after the write, so handlers read the condition as it now
            // stands.
            if (this.ValueChanged != null)
                this.ValueChanged(this, EventArgs.Empty);
        }

        protected override void Dispose(bool disposing)
        {
            // The menu is unsubscribed only when a button exists, matching the constructor's
            // conditional subscription. A new delegate removes the old one because delegates
            // compare equal by target and method.
            if (disposing && this.btnField != null)
                this.editor.FieldMenu.CommandClick -= new CommandEventHandler(this.FieldMenu_CommandClick);
            base.Dispose(disposing);
        }
    }
}
