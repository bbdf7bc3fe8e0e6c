/*
 * Describes one configured step of a form: when it runs, its order, its text settings and which
 * workflow type executes it.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Umbraco.Forms.Core.Enums;
using Umbraco.Forms.Core.Providers;

namespace Umbraco.Forms.Core
{
    [Serializable]
    public class Workflow : IWorkflow
    {
        /// <summary>
        /// The field is not serialized, and after deserialization the Type getter loads it again.
        /// </summary>
        [NonSerialized] private WorkflowType _type;

        public Guid Id { get; set; }
        public string Name { get; set; } = "";
        public Guid Form { get; set; }
        public bool Active { get; set; }
        public FormState ExecutesOn { get; set; }
        public int SortOrder { get; set; }
        public Dictionary<string, string> Settings { get; set; } = new Dictionary<string, string>();
        public Guid WorkflowTypeId { get; set; }

        [JsonIgnore]
        public WorkflowType Type
        {
            // The cached type is reused only while its Id still equals WorkflowTypeId; otherwise
            // it is fetched again from the provider collection.
            get { return _type != null && _type.Id == WorkflowTypeId ? _type : (_type = WorkflowTypeProviderCollection.Instance.GetProvider(WorkflowTypeId)); }
            // Assigning null clears WorkflowTypeId to Guid.Empty.
            set { _type = value; WorkflowTypeId = value != null ? value.Id : Guid.Empty; }
        }

        public static Workflow Create()
        {
            return new Workflow { Active = true, ExecutesOn = FormState.Submitted };
        }
    }
}
