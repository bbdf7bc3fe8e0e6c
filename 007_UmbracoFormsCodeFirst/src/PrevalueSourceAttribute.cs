/*
 * Tags a class with a name given at construction; the usage rules allow one per class and keep it
 * off derived classes.
 */
using System;

namespace Umbraco.Forms.CodeFirst
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class PrevalueSourceAttribute : Attribute
    {
        public PrevalueSourceAttribute(String name)
        {
            this.Name = name;
        }

        private string _name;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }        
    }
}
