using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Umbraco.Forms.Core;

namespace Umbraco.Forms.CodeFirst
{
    /// <summary>
    /// A workflow written in code, listed by a form class's Workflows. It is also a workflow type,
    /// so the stored workflow the synchroniser makes for it runs it like any other. Mark the
    /// subclass with [Workflow] for its name, the state it executes on and whether it is active.
    /// </summary>
    public abstract class WorkflowBase : WorkflowType
    {
        protected WorkflowBase()
        {
            // The same id in every app domain, so the stored workflow finds its type again.
            using (var md5 = MD5.Create())
                Id = new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(GetType().FullName)));

            var attribute = (WorkflowAttribute)Attribute.GetCustomAttribute(GetType(), typeof(WorkflowAttribute));
            Name = attribute != null ? attribute.Name : GetType().Name;
        }

        public override List<Exception> ValidateSettings()
        {
            return new List<Exception>();
        }
    }
}
