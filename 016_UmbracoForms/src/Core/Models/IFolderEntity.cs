/*
 * Describes a folder record with a name and an optional parent folder key.
 */
using System;
using Umbraco.Core.Models.Entities;

namespace Umbraco.Forms.Core.Models
{
    public interface IFolderEntity : IEntity, IRememberBeingDirty
    {
        string Name { get; set; }
        Guid? ParentKey { get; set; }
    }
}
