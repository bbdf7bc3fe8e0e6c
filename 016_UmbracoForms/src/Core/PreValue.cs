using System;

namespace Umbraco.Forms.Core
{
    /// <summary>One choice of a list field; Id is an int (text files) or a string (designer), compared as text.</summary>
    [Serializable]
    public class PreValue
    {
        public object Id { get; set; }
        public string Value { get; set; }
        public int SortOrder { get; set; }

        public static PreValue Create()
        {
            return new PreValue { Id = Guid.NewGuid().ToString(), Value = "" };
        }
    }
}
