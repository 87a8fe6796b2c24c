using System;

namespace Janus.Windows.FilterEditor
{
    /// <summary>
    /// The logical operators offered for sub-conditions, each with or without Not.
    /// </summary>
    [Flags]
    public enum AvailableLogicalOperators
    {
        And = 1,
        AndNot = 2,
        Or = 4,
        OrNot = 8,
        Xor = 16,
        XorNot = 32
    }
}
