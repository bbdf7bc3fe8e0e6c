using System;

namespace Umbraco.Forms.Core
{
    /// <summary>Base of every provider (field types, workflow types, data sources, ...): collections key by Id.</summary>
    public abstract class ProviderBase
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
