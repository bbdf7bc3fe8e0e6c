/*
 * Deployable redirect: a URL, its hash, the content key and a UTC creation time.
 */
using System;
using Umbraco.Courier.Core;

namespace Umbraco.Courier.ItemProviders.ItemProviders.Entities
{
    public class RedirectUrl : Item
    {
        public DateTime CreateDateUtc { get; set; }

        public string Url { get; set; }

        public Guid ContentKey { get; set; }

        public string UrlHash { get; set; }
    }
}
