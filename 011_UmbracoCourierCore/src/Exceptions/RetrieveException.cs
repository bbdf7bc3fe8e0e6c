using System;

namespace Umbraco.Courier.Core.Exceptions
{
    /// <summary>
    /// Represents an exception that occurs while a IItem is being retrieved from a Revision
    /// </summary>
    public class RetrieveException : ItemException
    {
        /// <summary>
        /// Placeholders match ItemException: {0} is the item id and {1} is the provider id.
        /// </summary>
        public static string MessageFormat = "Error retrieving item [{0}] from provider [{1}].";

        public RetrieveException(ItemIdentifier itemId, Exception exception)
            : base(itemId, MessageFormat, exception)
        {
        }
    }
}
