/*
 * Data for conditional fields: a condition on a field with an action, a logic type and a list of
 * rules. Each rule compares another field's value with a value through an operator. These types
 * carry data only.
 */
using System;
using System.Collections.Generic;

namespace Umbraco.Forms.Core
{
    public enum FieldConditionActionType { Show, Hide }

    public enum FieldConditionLogicType { All, Any }

    public enum FieldConditionRuleOperator { Is, IsNot, GreaterThan, LessThan, Contains, StartsWith, EndsWith }

    /// <summary>Show or hide a field when all/any of its rules hold (evaluated client-side).</summary>
    [Serializable]
    public class FieldCondition
    {
        public Guid Field { get; set; }
        public bool Enabled { get; set; }
        public FieldConditionActionType ActionType { get; set; }
        public FieldConditionLogicType LogicType { get; set; }
        public List<FieldConditionRule> Rules { get; set; } = new List<FieldConditionRule>();
    }

    [Serializable]
    public class FieldConditionRule
    {
        public Guid Id { get; set; }
        /// <summary>
        /// The field whose value this rule tests, by its id.
        /// </summary>
        public Guid Field { get; set; }
        public FieldConditionRuleOperator Operator { get; set; }
        public string Value { get; set; }
    }
}
