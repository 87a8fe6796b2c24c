/*
 * Builds a window holding one filter editor over four typed fields and prints a full snapshot of
 * the condition tree each time the editor reports a change. The handler reads FilterCondition
 * again on every event, so each dump shows the whole tree rather than what changed. Write walks
 * the tree depth first through Conditions, and ToText turns each condition's two values into text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Janus.Data;
using Janus.Windows.FilterEditor;

/// <summary>
/// A form filled by a filter editor over four fields. Each change writes the condition tree to the
/// console, a line a condition, indented by depth.
/// </summary>
static class Program
{
    /// <summary>
    /// Windows Forms needs the UI thread in a single-threaded apartment.
    /// </summary>
    [STAThread]
    static void Main()
    {
        Form form = new Form();
        form.Text = "Filter editor";
        form.Size = new Size(900, 400);
        FilterEditor editor = new FilterEditor();
        editor.Dock = DockStyle.Fill;
        // With this set, each value editor the editor creates gets a drop-down button for picking
        // one of the fields below instead of typing a value.
        editor.AllowFilterByFieldValue = true;
        editor.Fields = new IJanusField[]
        {
            new JanusField("Name", "Name", TypeCode.String),
            new JanusField("Quantity", "Quantity", TypeCode.Int32),
            new JanusField("OrderDate", "Order date", TypeCode.DateTime),
            new JanusField("Shipped", "Shipped", TypeCode.Boolean)
        };
        // The handler takes no parameter list, so it fits EventHandler. FilterCondition may be
        // null here after the root condition is removed, and Write handles that.
        editor.ConditionChanged += delegate
        {
            Console.WriteLine("--");
            Write(editor.FilterCondition, 0);
        };
        form.Controls.Add(editor);
        Application.Run(form);
    }

    static void Write(IJanusCondition condition, int depth)
    {
        if (condition == null)
        {
            Console.WriteLine("(no condition)");
            return;
        }
        // For example, a negated condition one level down with Quantity greater than 5 prints "
        // And Not Quantity GreaterThan '5' null enabled".
        string line = new string(' ', depth * 2) + condition.LogicalOperator + (condition.Negation ? " Not" : "")
            + " " + (condition.Field == null ? "(no field)" : condition.Field.Key) + " " + condition.ConditionOperator
            + " " + ToText(condition.Value1, condition.ValueField1) + " " + ToText(condition.Value2, condition.ValueField2)
            + (condition.Enabled ? " enabled" : " disabled");
        Console.WriteLine(line);
        // Each level adds two spaces of indent.
        foreach (IJanusCondition child in condition.Conditions)
            Write(child, depth + 1);
    }

    static string ToText(object value, IJanusField valueField)
    {
        // A field reference wins over Value, which the value editor clears to null when a field is
        // picked.
        if (valueField != null)
            return "[field " + valueField.Key + "]";
        // A list from In or NotIn, such as object[]{1, 2, 3}, prints unquoted as "(1, 2, 3)".
        Array items = value as Array;
        if (items != null)
        {
            string[] texts = new string[items.Length];
            for (int i = 0; i < items.Length; i++)
                texts[i] = Convert.ToString(items.GetValue(i));
            return "(" + string.Join(", ", texts) + ")";
        }
        return value == null ? "null" : "'" + value + "'";
    }
}
