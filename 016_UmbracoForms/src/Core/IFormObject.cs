/*
 * Minimal public contract for anything identified by a settable Guid Id.
 */
using System;

namespace Umbraco.Forms.Core
{
    public interface IFormObject
    {
        Guid Id { get; set; }
    }

}
