/*
 * Document type item that adds allowed templates and a default template. It maps the inherited
 * content-type members onto document-specific XML names. The obsolete AllowedChildDocumentTypes,
 * MasterDocumentType and MasterDocumentTypes only read and write the general members, and they are
 * hash-ignored so each value is hashed once. The base constructor creates the allowed-child and
 * master lists; this constructor creates only AllowedTemplates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Umbraco.Courier.Core;

namespace Umbraco.Courier.ItemProviders
{
	public class DocumentType : ContentTypeCompositionBase
	{
		public DocumentType()
		{
			AllowedTemplates = new List<string>();
		}

        #region Obsolete
		[XmlArray("AllowedChildDocumentTypes")]
		public override List<string> AllowedChildContentTypes { get; set; }

		[Obsolete("This is here only for backwards compat, use AllowedChildContentTypes instead")]
		[HashIgnore]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public List<string> AllowedChildDocumentTypes
		{
			get { return AllowedChildContentTypes; }
			set { AllowedChildContentTypes = value; }
		}
		/// <summary>
		/// DocumentTypeItemProvider turns the default template into a dependency, or every entry
		/// here when includeAllTemplates is on.
		/// </summary>
		public List<string> AllowedTemplates { get; set; }
		public string DefaultTemplate { get; set; }
		
		[XmlElement("MasterDocumentType")]
        public override string MasterContentType { get; set; }

		[XmlArray("MasterDocumentTypes")]
		public override List<string> MasterContentTypes { get; set; }

		[EditorBrowsable(EditorBrowsableState.Never)]
		[Obsolete("This is here only for backwards compat, use MasterContentType instead")]
		[HashIgnore]
		public string MasterDocumentType
		{
			get { return MasterContentType; }
			set { MasterContentType = value; }
		}
		[Obsolete("This is here only for backwards compat, use MasterContentTypes instead")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[HashIgnore]
		public List<string> MasterDocumentTypes
		{
			get { return MasterContentTypes; }
			set { MasterContentTypes = value; }
		}

		/// <summary>
		/// Returns true unconditionally, so the XmlSerializer ShouldSerialize convention writes
		/// MasterDocumentTypes every time.
		/// </summary>
		public bool ShouldSerializeMasterDocumentTypes()
		{
			return true;
		}
        #endregion
    }
}
