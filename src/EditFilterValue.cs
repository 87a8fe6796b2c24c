namespace Janus.Windows.FilterEditor
{
    /// <summary>
    /// Which value of a condition a value editor edits.
    /// </summary>
    internal enum EditFilterValue
    {
        Value1,
        Value2
    }
}
