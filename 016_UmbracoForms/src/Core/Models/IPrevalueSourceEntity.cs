/*
 * Describes a stored prevalue source record: its name, string settings and the id of its source
 * type.
 */
using System;
using System.Collections.Generic;
using Umbraco.Core.Models.Entities;

namespace Umbraco.Forms.Core.Models
{
    public interface IPrevalueSourceEntity : IEntity, IRememberBeingDirty
    {
        string Name { get; set; }
        Dictionary<string,string> Settings { get; set; }
        Guid FieldPreValueSourceTypeId { get; set; }
    }
}
