using System;

namespace Umbraco.Forms.Core
{
    /// <summary>A key/value setting of a field.</summary>
    [Serializable]
    public struct Setting<TKey, TValue>
    {
        public TKey Key { get; set; }
        public TValue Value { get; set; }
    }
}
