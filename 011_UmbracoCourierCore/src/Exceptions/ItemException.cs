using System;

namespace Umbraco.Courier.Core.Exceptions
{
    /// <summary>
    /// Represents an exception that occurs while a IItem is being retrieved from a Revision
    /// </summary>
    public abstract class ItemException : Exception
    {
        /// <summary>
        /// The message is built from the item identifier before the base constructor runs, so
        /// subclasses only supply a format string.
        /// </summary>
        protected ItemException(ItemIdentifier itemId, string messageFormat, Exception exception)
            : base(GetErrorMessage(messageFormat, itemId), exception)
        { }

        private static string GetErrorMessage(string messageFormat, ItemIdentifier itemId)
        {
            // The format receives the item id as {0} and the provider id as {1}.
            string id = itemId.Id;
            Guid providerId = itemId.ProviderId;
            return string.Format(messageFormat, id, providerId);
        }
    }
}
