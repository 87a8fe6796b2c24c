using System;
using System.Drawing;
using Janus.Data;

namespace Janus.Windows.FilterEditor
{
    internal static class DisplayHelper
    {
        /// <summary>
        /// Returns a 16 x 16 copy of the image, scaled to fit.
        /// </summary>
        internal static Image ToSmallImage(Image image)
        {
            Bitmap small = new Bitmap(16, 16);
            using (Graphics g = Graphics.FromImage(small))
            {
                g.DrawImage(image, 0, 0, 16, 16);
            }
            return small;
        }

        /// <summary>
        /// The texts of the logical operators are named after them, with Not after the name where
        /// the operator is negated.
        /// </summary>
        internal static string ToLogicalOperatorString(LogicalOperator logicalOperator, bool negation, BuiltInTextList textList)
        {
            string name = logicalOperator.ToString() + (negation ? "Not" : "");
            return textList[(BuiltInText)Enum.Parse(typeof(BuiltInText), name)];
        }

        /// <summary>
        /// The texts of the comparisons are named after them.
        /// </summary>
        internal static string ToConditionOperatorString(ConditionOperator conditionOperator, BuiltInTextList textList)
        {
            return textList[(BuiltInText)Enum.Parse(typeof(BuiltInText), conditionOperator.ToString())];
        }
    }
}
