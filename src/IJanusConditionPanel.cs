using Janus.Data;
using Janus.Windows.Common;

namespace Janus.Windows.FilterEditor
{
    /// <summary>
    /// The owner of a condition panel: the FilterEditor for the root panel, the parent panel for a
    /// sub-condition. Panels read their settings through it and report changes up the tree.
    /// </summary>
    internal interface IJanusConditionPanel
    {
        int RowHeight { get; }
        BuiltInTextList BuiltInTextList { get; }
        FilterEditor FilterEditor { get; }
        IJanusCondition FilterCondition { get; }
        VisualStyleManager VisualStyleManager { get; }
        void OnChildConditionAdded(IJanusCondition condition);
        void OnChildConditionRemoved(ConditionPanel fContainer);
        void OnConditionChanged();
        void InvalidateConditions();
    }
}
