/*
 * Property attribute that names a setting and builds its editing control: the control type name is
 * instantiated from a chosen assembly and given prevalues split from a comma-separated string.
 */
using System;
using System.Collections.Generic;
using Umbraco.Courier.Core;
using System.Reflection;

namespace Umbraco.Courier.Core.Attributes
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class Setting : Attribute
    {
        public string assembly;
        public string control;
        public string description;
        public string prevalues;
        private string name;

        public Setting(string name)
        {
            this.name = name;
            this.description = "";
            this.control = "Umbraco.Forms.Core.FieldSetting.TextField";
            this.prevalues = "";
        }

        public FieldSettingType GetFieldSettingType()
        {
            // An empty assembly name means the assembly holding this code; CreateInstance returns
            // null for an unknown type, so prevalues are then skipped.
            var assemblyToUse = String.IsNullOrEmpty(this.assembly) ? Assembly.GetExecutingAssembly() : Assembly.Load(this.assembly);
            var result = (FieldSettingType)assemblyToUse.CreateInstance(control);
            if (result != null)
            {
                result.Prevalues = GetPrevalues();
            }
            return result;
        }

        public String GetName()
        {
            return this.name;
        }

        public List<String> GetPrevalues()
        {
            var result = new List<String>();
            // An empty string still yields one empty entry, and nothing is trimmed: "a, b" gives
            // "a" and " b".
            result.AddRange(this.prevalues.Split(','));
            return result;
        }
    }
}
