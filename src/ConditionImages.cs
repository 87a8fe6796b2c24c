using System.Drawing;

namespace Janus.Windows.FilterEditor
{
    /// <summary>
    /// The images of the add and remove buttons. The art is missing, so both are blank
    /// placeholders.
    /// </summary>
    internal static class ConditionImages
    {
        internal static readonly Image AddConditionImage = new Bitmap(16, 16);
        internal static readonly Image RemoveConditionImage = new Bitmap(16, 16);
    }
}
