/*
 * Abstract base for a code-first form, whose virtual members default to no workflows, no
 * validation errors, and empty Submit and Approve.
 */
using System;
using System.Collections.Generic;
using Umbraco.Forms.Core;

namespace Umbraco.Forms.CodeFirst
{
    public abstract class FormBase
    {
        public virtual List<WorkflowBase> Workflows
        {
            get
            {
                // A new list is built on every get, so items added to the returned list are lost.
                return new List<WorkflowBase>();
            }
        }

        public virtual IEnumerable<Exception> Validate()
        {
            return new List<Exception>();
        }

        public virtual void Submit()
        {
        }

        public virtual void Approve()
        {
        }
    }
}
