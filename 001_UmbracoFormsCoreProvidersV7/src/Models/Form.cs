/*
 * Lightweight data contract that serializes a form's id, its name and a readable summary of its
 * fields under lowercase member names.
 */
using System;
using System.Runtime.Serialization;

namespace Umbraco.Forms.Core.Providers.V7.Models
{
    [DataContract(Name = "form")]
    public class Form
    {
        [DataMember(Name = "id")]
        public Guid Id { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "fields")]
        public string Fields { get; set; }
    }
}
