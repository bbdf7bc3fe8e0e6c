using System;

namespace Umbraco.Licensing
{
    /// <summary>
    /// Read-only sale details offered when a license is generated.
    /// </summary>
    public interface ISale
    {
        //Fields can be added here to retrieve them from the sale details when a license is generated
        string ProductName { get; }
        string DistributorName { get; }
        DateTime Date { get; }
        string Reference { get; }
        /// <summary>
        /// Quantity is a short, so values above 32767 cannot be held.
        /// </summary>
        short Quantity { get; }
        string Comments { get; }
    }
}
