// Stand-in for the outside library's Janus.Windows.Common namespace, with only what the filter
// editor uses.
using System.ComponentModel;

namespace Janus.Windows.Common
{
    /// <summary>
    /// The shared look of the controls that hold it. This stand-in carries no style of its own, so
    /// the controls keep the system look.
    /// </summary>
    public class VisualStyleManager : Component
    {
    }

    public enum TextAlignment
    {
        Near
    }

    public enum ImageHorizontalAlignment
    {
        Near
    }
}
