/*
 * Names every text the editor shows and keeps a replaceable string for each, keyed by the enum
 * value in a Hashtable. DisplayHelper finds the texts for logical and comparison operators with
 * Enum.Parse on the operator's name, so those member names must match LogicalOperator (plus "Not")
 * and ConditionOperator exactly. A name without a matching member makes Enum.Parse throw
 * ArgumentException.
 */
using System.Collections;

namespace Janus.Windows.FilterEditor
{
    /// <summary>
    /// The texts the editor shows. The logical operators and the comparisons carry the names of
    /// the operators they stand for.
    /// </summary>
    public enum BuiltInText
    {
        EmptyConditionText,
        AddConditionTooltip,
        RemoveConditionTooltip,
        ChooseFieldText,
        AddCondition,
        Delete,
        /// <summary>
        /// For LogicalOperator.Or with negation, DisplayHelper builds "OrNot", which gives
        /// BuiltInText.OrNot and the text "Or not".
        /// </summary>
        And,
        AndNot,
        Or,
        OrNot,
        Xor,
        XorNot,
        /// <summary>
        /// From here to the end, the members mirror ConditionOperator name for name.
        /// </summary>
        Equal,
        NotEqual,
        GreaterThan,
        GreaterThanOrEqualTo,
        LessThan,
        LessThanOrEqualTo,
        Between,
        NotBetween,
        BeginsWith,
        EndsWith,
        Contains,
        NotContains,
        In,
        NotIn,
        IsEmpty,
        NotIsEmpty,
        IsNull,
        NotIsNull
    }

    /// <summary>
    /// The text for each BuiltInText; a caller may replace any of them.
    /// </summary>
    public class BuiltInTextList
    {
        /// <summary>
        /// Keys are boxed enum values, and lookup matches them by value.
        /// </summary>
        private Hashtable texts = new Hashtable();

        public BuiltInTextList()
        {
            // Every member gets a text here, so the getter gives null only if a caller stores
            // null.
            this.texts[BuiltInText.EmptyConditionText] = "Click here to add a condition";
            this.texts[BuiltInText.AddConditionTooltip] = "Add a condition";
            this.texts[BuiltInText.RemoveConditionTooltip] = "Remove this condition";
            this.texts[BuiltInText.ChooseFieldText] = "(choose a field)";
            this.texts[BuiltInText.AddCondition] = "Add condition";
            this.texts[BuiltInText.Delete] = "Delete";
            this.texts[BuiltInText.And] = "And";
            this.texts[BuiltInText.AndNot] = "And not";
            this.texts[BuiltInText.Or] = "Or";
            this.texts[BuiltInText.OrNot] = "Or not";
            this.texts[BuiltInText.Xor] = "Xor";
            this.texts[BuiltInText.XorNot] = "Xor not";
            this.texts[BuiltInText.Equal] = "equals";
            this.texts[BuiltInText.NotEqual] = "does not equal";
            this.texts[BuiltInText.GreaterThan] = "is greater than";
            this.texts[BuiltInText.GreaterThanOrEqualTo] = "is at least";
            this.texts[BuiltInText.LessThan] = "is less than";
            this.texts[BuiltInText.LessThanOrEqualTo] = "is at most";
            this.texts[BuiltInText.Between] = "is between";
            this.texts[BuiltInText.NotBetween] = "is not between";
            this.texts[BuiltInText.BeginsWith] = "begins with";
            this.texts[BuiltInText.EndsWith] = "ends with";
            this.texts[BuiltInText.Contains] = "contains";
            this.texts[BuiltInText.NotContains] = "does not contain";
            this.texts[BuiltInText.In] = "is in list";
            this.texts[BuiltInText.NotIn] = "is not in list";
            this.texts[BuiltInText.IsEmpty] = "is empty";
            this.texts[BuiltInText.NotIsEmpty] = "is not empty";
            this.texts[BuiltInText.IsNull] = "is null";
            this.texts[BuiltInText.NotIsNull] = "is not null";
        }

        public string this[BuiltInText text]
        {
            // A missing key gives null from the Hashtable, and the cast passes it through.
            get { return (string)this.texts[text]; }
            set { this.texts[text] = value; }
        }
    }
}
