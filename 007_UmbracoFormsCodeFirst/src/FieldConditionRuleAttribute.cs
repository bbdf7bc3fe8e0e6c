/*
 * Describes one condition rule on a field property: the name of the field to test, the operator
 * and the value to compare. Several may stack on one property.
 */
using System;
using Umbraco.Forms.Core;

namespace Umbraco.Forms.CodeFirst
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true, Inherited = false)]
    public class FieldConditionRuleAttribute : Attribute
    {
        public FieldConditionRuleAttribute(string field, FieldConditionRuleOperator ruleOperator, string value)
        {
            Field = field;
            RuleOperator = ruleOperator;
            Value = value;
        }

        public string Field { get; set; }

        public FieldConditionRuleOperator RuleOperator { get; set; }

        public string Value { get; set; }
    }
}
