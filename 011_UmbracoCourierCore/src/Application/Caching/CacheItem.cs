/*
 * Holds one cached value plus its expiry in local time. AbsoluteExpiration starts as now plus
 * expirationTime, and for sliding items only it is reset to now plus that span on each
 * ExtendExpirationIfSliding call.
 */
using System;

namespace Umbraco.Courier.Core.Application.Caching
{
    internal class CacheItem<TValue>
    {
        internal DateTime AbsoluteExpiration {get; private set;}
        private TValue value;
        private ExpirationType expirationType;
        private TimeSpan expirationTime;

        public CacheItem(TValue value, ExpirationType expirationType, TimeSpan expirationTime)
        {
            this.value = value;
            this.expirationType = expirationType;
            this.expirationTime = expirationTime;
            AbsoluteExpiration = DateTime.Now.Add(expirationTime);
        }
        
        public void ExtendExpirationIfSliding()
        {
            // Example with a 5-minute span: an item created at t=0 expires at t=5. A read at t=3
            // moves a sliding item to t=8, while a fixed item stays at t=5.
            if (expirationType == ExpirationType.SlidingExpiration)
            {
                AbsoluteExpiration = DateTime.Now.Add(expirationTime);
            }
        }

        public bool IsExpired()
        {
            // The comparison is strict, so an item is still valid at exactly AbsoluteExpiration.
            return DateTime.Now > AbsoluteExpiration;
        }

        public TValue Value
        {
            get { return value; }
        }
    }
}
