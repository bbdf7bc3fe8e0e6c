/*
 * One public access rule, given by a rule type and value.
 */
using System;
using Umbraco.Courier.Core;

namespace Umbraco.Courier.ItemProviders.ItemProviders.Entities
{
    public class PublicAccessRule
    {
        /// <summary>
        /// Hash-ignored, so only the rule type and value affect the hash.
        /// </summary>
        [HashIgnore]
        public Guid Id { get; set; }
        public string RuleValue { get; set; }
        public string RuleType { get; set; }
    }
}
