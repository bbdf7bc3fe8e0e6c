/*
 * Base for content types that have a master type, a list of allowed child types and a list of
 * master types. GetHash sorts both lists ordinally in place, then delegates to the base hash and
 * caches the result. Subclasses override the three abstract members to give them their own XML
 * names.
 */
using System;
using System.Collections.Generic;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Helpers;
using System.Web.Configuration;
using System.Xml.Serialization;

namespace Umbraco.Courier.ItemProviders
{
    public abstract class ContentTypeCompositionBase : ContentTypeBase
    {
        /// <summary>
        /// Holds the calculated hash value
        /// </summary>
        private string _hash;

        protected ContentTypeCompositionBase()
        {
            // These setters reach the subclasses' overriding auto-properties, so both lists exist
            // before any subclass constructor runs.
            AllowedChildContentTypes = new List<string>();
            MasterContentTypes = new List<string>();
        }

        /// <summary>
        /// Ignored at this level; DocumentType and MediaType override it with their own XML element
        /// names.
        /// </summary>
        [XmlIgnore]
        public abstract string MasterContentType { get; set; }

        [XmlIgnore]
        public abstract List<string> AllowedChildContentTypes { get; set; }

        [XmlIgnore]
        public abstract List<string> MasterContentTypes { get; set; }

        public override string GetHash()
        {
            // Cache hash locally 
            if (_hash != null)
                return _hash;
            // Make sure the lists are ordered alphabeticaly
            AllowedChildContentTypes.Sort((x, y) => string.Compare(x, y, StringComparison.Ordinal));
            // Ordinal order puts uppercase first, so [b, A] becomes [A, b]. The lists stay
            // reordered for callers after hashing.
            MasterContentTypes.Sort((x, y) => string.Compare(x, y, StringComparison.Ordinal));

            // Make the hash
            _hash = base.GetHash(); 

            // Cached after the first call, so list changes made later do not alter the returned
            // hash.
            return _hash;
        }
    }
}
