// Stand-in for the outside library's Janus.Data namespace: the condition and field types that the
// filter editor reads and writes, with only the members it calls.
using System;
using System.Collections;

namespace Janus.Data
{
    public enum ConditionOperator
    {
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

    public enum LogicalOperator
    {
        And,
        Or,
        Xor
    }

    /// <summary>
    /// String compares a field as text whatever its data type; Value compares by the data type.
    /// </summary>
    public enum CompareTarget
    {
        Value,
        String
    }

    public interface IJanusField
    {
        string Key { get; }
        string DisplayName { get; }
        TypeCode DataTypeCode { get; }
        CompareTarget CompareTarget { get; }
    }

    public interface IJanusCondition
    {
        IJanusField Field { get; set; }
        ConditionOperator ConditionOperator { get; set; }
        LogicalOperator LogicalOperator { get; set; }
        bool Negation { get; set; }
        bool Enabled { get; set; }
        object Value1 { get; set; }
        object Value2 { get; set; }
        IJanusField ValueField1 { get; set; }
        IJanusField ValueField2 { get; set; }
        ICollection Conditions { get; }
        IJanusCondition AddCondition();
        void RemoveCondition(IJanusCondition condition);
    }

    public class JanusField : IJanusField
    {
        public JanusField(string key, string displayName, TypeCode dataTypeCode)
        {
            this.Key = key;
            this.DisplayName = displayName;
            this.DataTypeCode = dataTypeCode;
        }

        public string Key { get; private set; }
        public string DisplayName { get; private set; }
        public TypeCode DataTypeCode { get; private set; }
        public CompareTarget CompareTarget { get; set; }
    }

    public class JanusCondition : IJanusCondition
    {
        private ArrayList conditions = new ArrayList();

        public IJanusField Field { get; set; }
        public ConditionOperator ConditionOperator { get; set; }
        public LogicalOperator LogicalOperator { get; set; }
        public bool Negation { get; set; }
        public bool Enabled { get; set; }
        public object Value1 { get; set; }
        public object Value2 { get; set; }
        public IJanusField ValueField1 { get; set; }
        public IJanusField ValueField2 { get; set; }

        public ICollection Conditions
        {
            get { return this.conditions; }
        }

        public IJanusCondition AddCondition()
        {
            JanusCondition child = new JanusCondition();
            this.conditions.Add(child);
            return child;
        }

        public void RemoveCondition(IJanusCondition condition)
        {
            this.conditions.Remove(condition);
        }
    }
}
