/*
 * Describes a prevalue source as a settable Guid identity, name, string-keyed settings and source
 * type.
 */
using System;
using System.Collections.Generic;

namespace Umbraco.Forms.Core
{
    public interface IFieldPreValueSource
    {
        Guid Id { get; set; }
        string Name { get; set; }
        Dictionary<string,string> Settings { get; set; }
        FieldPreValueSourceType Type { get; set; }
    }
}
