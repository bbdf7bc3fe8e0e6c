using System;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Enums;
using ItemConflictType = Umbraco.Courier.Core.Enums.ItemConflictType;

namespace Umbraco.Courier.RepositoryProviders.Webservices
{
    /// <summary>Namespace of the repository service, shared by the endpoint and its client.</summary>
    public static class RepositoryService
    {
        public const string Namespace = "http://courier.umbraco.org/repository/";
    }

    /// <summary>Who calls the repository service: a login and password, a back-office user id, or the api key.</summary>
    public class RepositoryCredentials
    {
        public string Login { get; set; }
        public string Password { get; set; }
        public string PasswordEncoding { get; set; }
        public string User { get; set; }
        public string ApiKey { get; set; }
    }

    /// <summary>A packaged item as it crosses the wire: its XML and its hash.</summary>
    public class ItemPackage
    {
        public byte[] Item { get; set; }
        public string Hash { get; set; }
    }

    /// <summary>The wire form of a <see cref="RepositoryActionResponse"/> (item as its key).</summary>
    public class ActionResult
    {
        public string ItemName { get; set; }
        public string ItemKey { get; set; }
        public string SessionKey { get; set; }
        public ItemStatus ItemStatus { get; set; }
        public string ExceptionType { get; set; }
        public string ExceptionMessage { get; set; }

        public static ActionResult From(RepositoryActionResponse response)
        {
            return new ActionResult
            {
                ItemName = response.ItemName,
                ItemKey = response.ItemId == null ? null : response.ItemId.ToString(),
                SessionKey = response.SessionKey,
                ItemStatus = response.ItemStatus,
                ExceptionType = response.ExceptionType,
                ExceptionMessage = response.ExceptionMessage
            };
        }

        public RepositoryActionResponse ToResponse()
        {
            if (ExceptionType != null)
                throw new ProviderException(ExceptionType + ": " + ExceptionMessage);
            return new RepositoryActionResponse
            {
                ItemName = ItemName,
                ItemId = ItemKey == null ? null : new ItemIdentifier(ItemKey),
                SessionKey = SessionKey,
                ItemStatus = ItemStatus
            };
        }
    }

    /// <summary>The wire form of an <see cref="ItemConflict"/> (values as text).</summary>
    public class Conflict
    {
        public string ItemKey { get; set; }
        public string ConflictKey { get; set; }
        public string ConflictDescription { get; set; }
        public ItemConflictType ConflictType { get; set; }
        public string ClientValue { get; set; }
        public string ServerValue { get; set; }
    }
}
