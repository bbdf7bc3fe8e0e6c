/*
 * Media item built on ContentBase that keeps the XML names MediaTypeAlias and MediaPath. The
 * obsolete MediaTypeAlias property only reads and writes ContentTypeAlias, and it is hash-ignored
 * so the alias is hashed once.
 */
using System;
using System.ComponentModel;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Helpers;
using System.Xml.Serialization;

namespace Umbraco.Courier.ItemProviders
{
    public class Media : ContentBase
    {

	    public Media()
	    {

	    }

        #region Obsolete

		[XmlElement("MediaTypeAlias")]
		public override string ContentTypeAlias { get; set; }

		[Obsolete("This is here only for backwards compat, use ContentContentTypes instead")]
		[HashIgnore]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public string MediaTypeAlias
		{
			get { return ContentTypeAlias; }
			set { ContentTypeAlias = value; }
		}

		/// <summary>
		/// Unlike MediaTypeAlias, MediaPath holds its own value rather than forwarding.
		/// </summary>
		[XmlElement("MediaPath")]
		public string MediaPath { get; set; }

        #endregion

    }
}
