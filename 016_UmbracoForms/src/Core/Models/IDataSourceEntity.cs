/*
 * Describes a stored data source record: its type id, name and string settings, plus
 * changed-property tracking.
 */
using System;
using System.Collections.Generic;
using Umbraco.Core.Models.Entities;

namespace Umbraco.Forms.Core.Models
{
    public interface IDataSourceEntity : IEntity, IRememberBeingDirty
    {
        Guid FormDataSourceTypeId { get; set; }
        string Name { get; set; }
        Dictionary<string, string> Settings { get; set; }
    }
}
