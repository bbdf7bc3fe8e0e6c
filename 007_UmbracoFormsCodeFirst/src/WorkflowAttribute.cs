/*
 * Attaches a name and a FormState to the element it decorates, plus an Active flag; every value
 * can be reassigned after construction.
 */
using System;
using Umbraco.Forms.Core.Enums;

namespace Umbraco.Forms.CodeFirst
{
    public class WorkflowAttribute : Attribute
    {
        public WorkflowAttribute(String name, FormState executesOn)
        {
            this.Name = name;
            this.ExecutesOn = executesOn;
            // Active has no constructor parameter, so it starts true until a caller sets it false.
            this.Active = true;
        }

        private string _name;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        private FormState _executesOn;

        public FormState ExecutesOn
        {
            get { return _executesOn; }
            set { _executesOn = value; }
        }
        private bool _active;

        public bool Active
        {
            get { return _active; }
            set { _active = value; }
        }
    }
}
