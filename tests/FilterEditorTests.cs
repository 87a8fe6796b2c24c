/*
 * Drives a filter editor control end to end: it is docked in a shown form, and the tests click its
 * buttons and menu items, type into its value boxes, and then check the condition tree it exposes.
 * xUnit builds a fresh instance per test, so every test gets a new form and editor with four
 * fields, and Dispose tears them down. Helpers find child controls by table layout cell, open
 * dropdown menus and pump the message loop so queued layout and events run before each assertion.
 * The ConditionChanged handler feeds a counter that lets tests count notifications.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Janus.Data;
using Janus.Windows.EditControls;
using Janus.Windows.FilterEditor;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FilterEditorTests
{
    /// <summary>
    /// Each test drives a real editor on a shown form through its buttons, menus and text boxes.
    /// </summary>
    public class EditorTests : IDisposable
    {
        /// <summary>
        /// Host window; the editor needs a shown, laid-out form so its table cells and handles
        /// exist when the tests query them.
        /// </summary>
        readonly Form form = new Form();
        readonly FilterEditor editor = new FilterEditor();
        readonly JanusField name = new JanusField("Name", "Name", TypeCode.String);
        readonly JanusField quantity = new JanusField("Quantity", "Quantity", TypeCode.Int32);
        readonly JanusField date = new JanusField("OrderDate", "Order date", TypeCode.DateTime);
        /// <summary>
        /// Its caption is empty, yet the tests find it in the field menu and on the field button as
        /// "Shipped".
        /// </summary>
        readonly JanusField shipped = new JanusField("Shipped", "", TypeCode.Boolean);
        /// <summary>
        /// Incremented once per ConditionChanged event; tests reset it to zero just before the
        /// steps whose notifications they count.
        /// </summary>
        int changes;

        static EditorTests()
        {
            // Set in the static constructor so it runs before any instance creates a window, which
            // the mode requires; exceptions raised in handlers during DoEvents then propagate into
            // the test instead of opening the thread exception dialog.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.ThrowException);
        }

        public EditorTests()
        {
            form.Size = new Size(900, 400);
            editor.Dock = DockStyle.Fill;
            // The field-as-value test picks a field from a button inside the value editor, and
            // this setting is on for every test.
            editor.AllowFilterByFieldValue = true;
            editor.Fields = new IJanusField[] { name, quantity, date, shipped };
            editor.ConditionChanged += delegate { changes++; };
            form.Controls.Add(editor);
            form.Show();
            // Lets the initial layout finish so cell lookups in the first assertions see placed
            // controls.
            Pump();
        }

        public void Dispose()
        {
            form.Dispose();
        }

        static void Pump()
        {
            // Several passes let messages posted while earlier ones are being handled run too,
            // before an assertion reads state.
            for (int i = 0; i < 3; i++)
                Application.DoEvents();
        }

        ConditionPanel Root
        {
            // Single throws unless the editor holds exactly one condition panel; the panel stays
            // even while no condition exists, when its first control is the placeholder button.
            get { return editor.Controls.OfType<ConditionPanel>().Single(); }
        }

        IJanusCondition Condition
        {
            get { return editor.FilterCondition; }
        }

        string T(BuiltInText text)
        {
            // Texts come from the editor's list rather than literals, so tests keep working when a
            // text is replaced, as the layout test does for Or.
            return editor.BuiltInTextList[text];
        }

        /// <summary>
        /// Row 0 of a condition panel edits its own condition; these read columns 1, 2, 5 and 6 of
        /// that row.
        /// </summary>
        static UIButton FieldButton(ConditionPanel panel) { return (UIButton)panel.GetControlFromPosition(1, 0); }
        static UIButton ComparisonButton(ConditionPanel panel) { return (UIButton)panel.GetControlFromPosition(2, 0); }
        static UIButton AddButton(ConditionPanel panel) { return (UIButton)panel.GetControlFromPosition(5, 0); }
        static UIButton RemoveButton(ConditionPanel panel) { return (UIButton)panel.GetControlFromPosition(6, 0); }

        static UIButton OperatorButton(ConditionPanel panel, int row)
        {
            // Rows from 1 down hold one nested two-cell table per sub-condition, with the logical
            // operator button in cell 0 and the child panel in cell 1.
            return (UIButton)((TableLayoutPanel)panel.GetControlFromPosition(0, row)).GetControlFromPosition(0, 0);
        }

        static ConditionPanel Child(ConditionPanel panel, int row)
        {
            return (ConditionPanel)((TableLayoutPanel)panel.GetControlFromPosition(0, row)).GetControlFromPosition(1, 0);
        }

        static string[] MenuTexts(UIButton button)
        {
            // Clicking first makes the button show its dropdown menu, whose items depend on
            // current state such as the chosen field's type.
            button.PerformClick();
            return button.DropDownContextMenu.Items.Cast<ToolStripItem>().Select(i => i.Text).ToArray();
        }

        static void Pick(UIButton button, string text)
        {
            button.PerformClick();
            // Single fails the test if the item is missing or appears twice.
            button.DropDownContextMenu.Items.Cast<ToolStripItem>().Single(i => i.Text == text).PerformClick();
            Pump();
        }

        static TextBox Box(CompareToControl valueEditor)
        {
            // A value editor is expected to contain exactly one text box.
            return valueEditor.Controls.OfType<TextBox>().Single();
        }

        void NewFilter(string field)
        {
            // Starts an empty root condition so a field can be chosen from the root's field
            // button.
            editor.BuildFilter();
            Pump();
            Pick(FieldButton(Root), field);
        }

        [Fact]
        public void PlaceholderBuildsRootCondition()
        {
            // With no condition the root panel shows only the placeholder button at Controls[0].
            Assert.Null(Condition);
            ((UIButton)Root.Controls[0]).PerformClick();
            Pump();
            Assert.NotNull(Condition);
            Assert.Same(Condition, Root.FilterCondition);
            Assert.Equal(T(BuiltInText.ChooseFieldText), FieldButton(Root).Text);
        }

        [Fact]
        public void RightClickMenuAddsAndDeletes()
        {
            // A right click has no public trigger, so the protected OnMouseUp is invoked by
            // reflection and the private buttonMenu field is read to reach the menu it opened.
            MethodInfo onMouseUp = typeof(Control).GetMethod("OnMouseUp", BindingFlags.NonPublic | BindingFlags.Instance);
            FieldInfo buttonMenu = typeof(ConditionPanel).GetField("buttonMenu", BindingFlags.NonPublic | BindingFlags.Instance);
            Action<ConditionPanel, string> rightClickPick = (panel, text) =>
            {
                // Right button, one click, at point (5, 5) of the panel.
                onMouseUp.Invoke(panel, new object[] { new MouseEventArgs(MouseButtons.Right, 1, 5, 5, 0) });
                ToolStripDropDown menu = (ToolStripDropDown)buttonMenu.GetValue(panel);
                menu.Items.Cast<ToolStripItem>().Single(i => i.Text == text).PerformClick();
                Pump();
            };
            // On the placeholder, Add creates the root; a second Add puts one child at row 1,
            // deleting it drops RowCount back to 1, and deleting the root clears the condition.
            rightClickPick(Root, T(BuiltInText.AddCondition));
            Assert.NotNull(Condition);
            rightClickPick(Root, T(BuiltInText.AddCondition));
            Assert.Single(Condition.Conditions);
            rightClickPick(Child(Root, 1), T(BuiltInText.Delete));
            Assert.Empty(Condition.Conditions);
            Assert.Equal(1, Root.RowCount);
            rightClickPick(Root, T(BuiltInText.Delete));
            Assert.Null(Condition);
        }

        [Fact]
        public void ChosenFieldSetsConditionButtonAndComparisons()
        {
            NewFilter("Quantity");
            Assert.Same(quantity, Condition.Field);
            Assert.Equal("Quantity", FieldButton(Root).Text);
            Box(Root.CompareToControl1).Text = "7";
            // The typed "7" comes back as the Int32 7 because Quantity is an Int32 field.
            Assert.Equal(7, Condition.Value1);

            Pick(FieldButton(Root), "Shipped");
            // Switching field discards the earlier value.
            Assert.Null(Condition.Value1);
            Assert.Equal("Shipped", FieldButton(Root).Text);
            string[] comparisons = MenuTexts(ComparisonButton(Root));
            Assert.Contains(T(BuiltInText.Equal), comparisons);
            Assert.Contains(T(BuiltInText.IsNull), comparisons);
            // A Boolean field offers equality and null tests but none of the ordering comparisons.
            foreach (BuiltInText ordering in new[] { BuiltInText.Between, BuiltInText.GreaterThan, BuiltInText.LessThan,
                BuiltInText.GreaterThanOrEqualTo, BuiltInText.LessThanOrEqualTo })
                Assert.DoesNotContain(T(ordering), comparisons);

            Pick(FieldButton(Root), "Name");
            Assert.Contains(T(BuiltInText.BeginsWith), MenuTexts(ComparisonButton(Root)));
        }

        [Fact]
        public void BetweenOnWholeNumberTakesTwoNumbers()
        {
            NewFilter("Quantity");
            Pick(ComparisonButton(Root), T(BuiltInText.Between));
            Assert.NotNull(Root.CompareToControl2);
            // Reset so that only the two edits below are counted, one notification each.
            changes = 0;
            Box(Root.CompareToControl1).Text = "5";
            Box(Root.CompareToControl2).Text = "10";
            Assert.Equal(5, Condition.Value1);
            Assert.Equal(10, Condition.Value2);
            Assert.True(Condition.Enabled);
            Assert.Equal(2, changes);

            // IsNull needs no operand, so both value editors go away and the condition stays
            // enabled.
            Pick(ComparisonButton(Root), T(BuiltInText.IsNull));
            Assert.Null(Root.CompareToControl1);
            Assert.Null(Root.CompareToControl2);
            Assert.True(Condition.Enabled);
        }

        [Fact]
        public void EmptyOrUnconvertibleValueDisablesCondition()
        {
            NewFilter("Name");
            Box(Root.CompareToControl1).Text = "abc";
            Assert.True(Condition.Enabled);
            Box(Root.CompareToControl1).Text = "";
            // Empty text is still stored as an empty string, but it disables the condition.
            Assert.Equal("", Condition.Value1);
            Assert.False(Condition.Enabled);

            Pick(FieldButton(Root), "Order date");
            // Text that cannot convert to a DateTime stores null and disables the condition.
            Box(Root.CompareToControl1).Text = "not a date";
            Assert.Null(Condition.Value1);
            Assert.False(Condition.Enabled);
        }

        [Fact]
        public void InTakesCommaSeparatedList()
        {
            NewFilter("Name");
            Pick(ComparisonButton(Root), T(BuiltInText.In));
            // Kept to show that leaving In replaces the list editor with a new value editor.
            CompareToControl listEditor = Root.CompareToControl1;
            Box(listEditor).Text = "a, b";
            // "a, b" is split at the comma and trimmed into a two-item object array.
            Assert.Equal(new object[] { "a", "b" }, (object[])Condition.Value1);
            Pick(ComparisonButton(Root), T(BuiltInText.Equal));
            Assert.NotSame(listEditor, Root.CompareToControl1);

            Pick(FieldButton(Root), "Quantity");
            Pick(ComparisonButton(Root), T(BuiltInText.NotIn));
            Box(Root.CompareToControl1).Text = "1, 2";
            Assert.Equal(new object[] { 1, 2 }, (object[])Condition.Value1);
            // One unconvertible item, such as "x", nulls the whole list and disables the
            // condition.
            Box(Root.CompareToControl1).Text = "1, x";
            Assert.Null(Condition.Value1);
            Assert.False(Condition.Enabled);
        }

        [Fact]
        public void AnotherFieldCanBeTheValue()
        {
            NewFilter("Quantity");
            Box(Root.CompareToControl1).Text = "3";
            // Choosing a field from the value editor's button sets ValueField1, clears Value1 and
            // leaves the condition's own field as it was.
            Pick(Root.CompareToControl1.Controls.OfType<UIButton>().Single(), "Order date");
            Assert.Same(date, Condition.ValueField1);
            Assert.Null(Condition.Value1);
            Assert.Same(quantity, Condition.Field);
            Assert.True(Condition.Enabled);
            // Typing a value again drops the field operand and stores the converted number.
            Box(Root.CompareToControl1).Text = "4";
            Assert.Null(Condition.ValueField1);
            Assert.Equal(4, Condition.Value1);
        }

        [Fact]
        public void SubConditionsNestAndTakeLogicalOperator()
        {
            // With these three flags the operator menu lists exactly And, Or and Or not, in that
            // order.
            editor.AvailableLogicalOperators = AvailableLogicalOperators.And | AvailableLogicalOperators.Or
                | AvailableLogicalOperators.OrNot;
            editor.BuildFilter();
            Pump();
            AddButton(Root).PerformClick();
            Pump();
            ConditionPanel child = Child(Root, 1);
            AddButton(child).PerformClick();
            Pump();
            IJanusCondition sub = Condition.Conditions.Cast<IJanusCondition>().Single();
            Assert.Same(sub, child.FilterCondition);
            Assert.Same(sub.Conditions.Cast<IJanusCondition>().Single(), Child(child, 1).FilterCondition);

            UIButton op = OperatorButton(Root, 1);
            Assert.Equal(new[] { "And", "Or", "Or not" }, MenuTexts(op));
            Pick(op, "Or not");
            // "Or not" is stored as Or with Negation set.
            Assert.Equal(LogicalOperator.Or, sub.LogicalOperator);
            Assert.True(sub.Negation);
            Assert.Equal("Or not", op.Text);
        }

        [Fact]
        public void RemovingClosesRowsUpAndRootGivesPlaceholder()
        {
            editor.BuildFilter();
            Pump();
            for (int i = 0; i < 3; i++)
            {
                AddButton(Root).PerformClick();
                Pump();
            }
            // Rows 1 to 3 now hold the three children; the third gets its own child so its panel
            // is taller.
            ConditionPanel third = Child(Root, 3);
            AddButton(third).PerformClick();
            Pump();
            RemoveButton(Child(Root, 2)).PerformClick();
            // Removing row 2 moves the third child up a row; RowCount drops from 4 to 3 and the
            // conditions from 3 to 2.
            Assert.Same(third, Child(Root, 2));
            Assert.Equal(3, Root.RowCount);
            // A row is sized to its child panel's height plus 3.
            Assert.Equal(third.Height + 3, (int)Root.RowStyles[2].Height);
            Assert.Equal(2, Condition.Conditions.Count);
            Pump();

            changes = 0;
            // Removing the root clears the condition, brings back the placeholder and raises
            // exactly one change.
            RemoveButton(Root).PerformClick();
            Pump();
            Assert.Null(Condition);
            Assert.Equal(T(BuiltInText.EmptyConditionText), Root.Controls[0].Text);
            Assert.Equal(1, changes);
        }

        [Fact]
        public void LoadedTreeShowsEveryCondition()
        {
            JanusCondition root = new JanusCondition();
            root.Field = name;
            root.Value1 = "x";
            IJanusCondition child = root.AddCondition();
            child.LogicalOperator = LogicalOperator.Xor;
            child.Negation = true;
            child.Field = quantity;
            child.ConditionOperator = ConditionOperator.Between;
            child.Value1 = 1;
            child.Value2 = 5;
            IJanusCondition grandchild = child.AddCondition();
            grandchild.Field = quantity;
            grandchild.ConditionOperator = ConditionOperator.In;
            grandchild.Value1 = new object[] { 1, 2 };
            // Assigning a prebuilt tree makes the editor create one panel per condition, nested as
            // in the tree.
            editor.FilterCondition = root;
            Pump();

            Assert.Equal("Name", FieldButton(Root).Text);
            Assert.Equal("x", Box(Root.CompareToControl1).Text);
            ConditionPanel childPanel = Child(Root, 1);
            Assert.Same(child, childPanel.FilterCondition);
            // Xor together with Negation is shown with the XorNot text.
            Assert.Equal(T(BuiltInText.XorNot), OperatorButton(Root, 1).Text);
            Assert.Equal(T(BuiltInText.Between), ComparisonButton(childPanel).Text);
            Assert.Equal("1", Box(childPanel.CompareToControl1).Text);
            Assert.Equal("5", Box(childPanel.CompareToControl2).Text);
            ConditionPanel grandchildPanel = Child(childPanel, 1);
            Assert.Same(grandchild, grandchildPanel.FilterCondition);
            // An In list is shown as its items joined by ", ".
            Assert.Equal("1, 2", Box(grandchildPanel.CompareToControl1).Text);
            // Showing the tree leaves the stored values as they were.
            Assert.Equal(5, child.Value2);
        }

        [Fact]
        public void LayoutFollowsContentAndEditorScrolls()
        {
            // A narrow form makes the root's minimum width exceed the editor's client width, so
            // the editor must scroll.
            form.Width = 300;
            editor.ConditionFrameBorderColor = Color.Blue;
            NewFilter("Quantity");
            Pick(ComparisonButton(Root), T(BuiltInText.Between));
            AddButton(Root).PerformClick();
            Pump();
            ConditionPanel child = Child(Root, 1);
            Assert.True(Root.MinimumSize.Width > editor.ClientSize.Width);
            Assert.Equal(Root.MinimumSize, editor.AutoScrollMinSize);
            // The root's height is one row for its own condition plus the child row, which is the
            // child's height plus 3.
            Assert.Equal(editor.RowHeight + child.Height + 3, Root.Height);

            Bitmap picture = new Bitmap(Root.Width, Root.Height);
            Root.DrawToBitmap(picture, new Rectangle(Point.Empty, picture.Size));
            // Renders the root and expects the configured frame colour at x 10 where the child row
            // starts, at y RowHeight.
            Assert.Equal(Color.Blue.ToArgb(), picture.GetPixel(10, editor.RowHeight).ToArgb());

            editor.BuiltInTextList[BuiltInText.Or] = "OR";
            // After a text is changed and the editor refreshed, the operator menu offers the new
            // text and picking it sets Or.
            editor.Refresh();
            Pick(OperatorButton(Root, 1), "OR");
            Assert.Equal(LogicalOperator.Or, child.FilterCondition.LogicalOperator);
            Assert.Equal("OR", OperatorButton(Root, 1).Text);
        }
    }
}
