using System;
using System.ComponentModel;

namespace Umbraco.Courier.Core.Application.Interfaces
{
    /// <summary>
    /// Interface provides main provider requirements for UaaS
    /// </summary>
    [Obsolete("This is not used it will be removed in future versions")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public interface IUaasItemProvider
    {
        string Name { get; }
        string Description { get; }
        Guid Id { get; }
    }
}
