/*
 * Document content item. It adds template, publish and draft state, release and expiry dates,
 * domains, access entry ids and redirect url ids to ContentBase. The content type alias is
 * serialized under a "DocumentTypeAlias" element.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Umbraco.Core;
using Umbraco.Core.Models;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Enums;
using Umbraco.Courier.ItemProviders.Entities;

namespace Umbraco.Courier.ItemProviders
{
    public class Document : ContentBase
    {
        /// <summary>
        /// Domains and AccessEntryIds start empty; RedirectUrlIds is not set here and stays null
        /// until assigned.
        /// </summary>
        public Document()
        {
            AccessEntryIds = new List<Guid>();
            Domains = new List<DocumentDomain>();
        }

        [XmlElement("DocumentTypeAlias")]
        public override string ContentTypeAlias { get; set; }

        [HashIgnore]
        [Obsolete("This is here only for backwards compat, use ContentContentTypes instead"), EditorBrowsable(EditorBrowsableState.Never)]
        public string DocumentTypeAlias { get { return ContentTypeAlias; } set{ ContentTypeAlias = value; } }

        public string Template { get; set; }
        public bool Published { get; set; }
        public bool Draft { get; set; }
        public DateTime ExpireDate { get; set; }
        public DateTime ReleaseDate { get; set; }

        [HashIgnore, XmlIgnore]
        public DateTime UpdateDate { get; set; }

        [HashIgnore, XmlIgnore]
        public DateTime PublishDate { get; set; }

        public List<DocumentDomain> Domains { get; set; }
        /// <summary>
        /// Left out of XML serialization.
        /// </summary>
        [XmlIgnore]
        public List<Guid> AccessEntryIds { get; set; }

        [HashIgnore]
        public List<Guid> RedirectUrlIds { get; set; }
    }
}
