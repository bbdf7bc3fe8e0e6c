/*
 * Describes which records of one form to export: the allowed states and an optional start and end
 * date.
 */
using System;
using System.Collections.Generic;
using Umbraco.Forms.Core.Enums;

namespace Umbraco.Forms.Core
{
    public class RecordExportFilter
    {
        public Guid Form { get; set; }
        public List<FormState> States { get; set; } = new List<FormState>();
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
    }
}
