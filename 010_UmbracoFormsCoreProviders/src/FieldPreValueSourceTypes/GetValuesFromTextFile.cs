/*
 * Prevalue source whose values are read by PreValueTextFileStorage from the file named in the
 * TextFile setting. An unset path gives an empty list rather than a lookup.
 */
using System;
using System.Collections.Generic;
using Umbraco.Forms.Core.Attributes;
using Umbraco.Forms.Core.Data.PrevalueSourceStorage;

namespace Umbraco.Forms.Core.Providers.FieldPreValueSourceTypes
{
    /// <summary>One value per line of a text file in the forms file system (017 MovePreValueTextFiles names it by Guid).</summary>
    public class GetValuesFromTextFile : FieldPreValueSourceType
    {
        public GetValuesFromTextFile()
        {
            // Stored sources find this type again by this fixed Guid, so it must stay unchanged.
            Id = new Guid("35C2053E-CBF7-4793-B27C-6E97B7671A2D");
            Name = "Get values from textfile";
            Description = "Upload textfile with values";
        }

        [Setting("TextFile", description = "Path of the text file in the forms file system")]
        public string TextFile { get; set; }

        public override List<PreValue> GetPreValues(Field field)
        {
            // A null or empty TextFile yields no values instead of asking storage for a missing
            // path.
            return string.IsNullOrEmpty(TextFile) ? new List<PreValue>() : new PreValueTextFileStorage().GetTextFilePreValues(TextFile);
        }

        public override List<Exception> ValidateSettings()
        {
            var errors = new List<Exception>();
            // The same unset case is reported here as an error, so a source without a file can be
            // flagged before use.
            if (string.IsNullOrEmpty(TextFile)) errors.Add(new Exception("'TextFile' setting has not been set"));
            return errors;
        }
    }
}
