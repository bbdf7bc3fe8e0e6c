/*
 * Media type item that maps the inherited master and allowed-child members onto media-specific XML
 * names. The obsolete MasterMediaType, AllowedChildMediaTypes and MasterMediaTypes only read and
 * write the general members. They are hash-ignored so each value is hashed once. The base
 * constructor creates both lists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Umbraco.Courier.Core;

namespace Umbraco.Courier.ItemProviders
{
	public class MediaType : ContentTypeCompositionBase
	{
		public MediaType()
		{
		}

        #region Obsolete

		/// <summary>
		/// Obsolete but carrying neither XmlIgnore nor HashIgnore, so it is still written to XML.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Obsolete("Media types don't have a template")]
		public string DefaultTemplate { get; set; }
		
		/// <summary>
		/// Serialized as MasterMediaType.
		/// </summary>
		[XmlElement("MasterMediaType")]
		public override string MasterContentType { get; set; }

		[Obsolete("This is here only for backwards compat, use MasterContentType instead")]
		[HashIgnore]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public string MasterMediaType
		{
			get { return MasterContentType; }
			set { MasterContentType = value; }
		}

		/// <summary>
		/// Serialized as the AllowedChildMediaTypes array.
		/// </summary>
		[XmlArray("AllowedChildMediaTypes")]
		public override List<string> AllowedChildContentTypes { get; set; }

		[EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This is here only for backwards compat, use AllowedChildContentTypes instead")]
		[HashIgnore]
		public List<string> AllowedChildMediaTypes
		{
			get { return AllowedChildContentTypes; }
			set { AllowedChildContentTypes = value; }
		}

		/// <summary>
		/// Serialized as the MasterMediaTypes array.
		/// </summary>
		[XmlArray("MasterMediaTypes")]
		public override List<string> MasterContentTypes { get; set; }

		[Obsolete("This is here only for backwards compat, use MasterContentTypes instead")]
		[HashIgnore]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public List<string> MasterMediaTypes
		{
			get { return MasterContentTypes; }
			set { MasterContentTypes = value; }
		}
        #endregion
    }
}
