/*
 * Attributes read by reflection over provider types. Setting marks a property edited in the back
 * office and carries the editor control's type name, its assembly, a view and comma-separated
 * prevalues, from which it builds a control instance and a value list. PriorityAttribute puts a
 * number on a class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Umbraco.Forms.Core.Attributes
{
    /// <summary>Marks a provider property as a setting edited in the back office.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class Setting : Attribute
    {
        private readonly string _name;
        public string description = "";
        public string control = "Umbraco.Forms.Core.FieldSetting.TextField";
        public string view = "";
        public string assembly = "";
        public string prevalues = "";

        public Setting(string name) { _name = name; }

        public string Description { get { return description; } set { description = value; } }
        public string View { get { return view; } set { view = value; } }

        public string GetName() { return _name; }

        /// <summary>An instance of the control type (this assembly, or the named one).</summary>
        public FieldSettingType GetFieldSettingType()
        {
            // An empty assembly name looks the control up in this library, and an unknown type
            // name falls back to the plain text field instead of failing.
            var asm = string.IsNullOrEmpty(assembly) ? typeof(Setting).Assembly : Assembly.Load(assembly);
            var type = asm.GetType(control) ?? typeof(FieldSetting.TextField);
            return (FieldSettingType)Activator.CreateInstance(type);
        }

        public List<string> GetPrevalues()
        {
            // Example: "a, ,b" splits into "a", " ", "b" (only zero-length entries are dropped),
            // and trimming then gives "a", "", "b".
            return (prevalues ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim()).ToList();
        }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class PriorityAttribute : Attribute
    {
        public PriorityAttribute(int priority) { Priority = priority; }
        public int Priority { get; private set; }
    }
}
