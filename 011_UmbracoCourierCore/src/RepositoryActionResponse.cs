/*
 * Records the outcome of one repository action on an item: its metadata, the session key, its
 * status, and any exception flattened into strings. LoadException and SetItemMeta copy these
 * values from an Exception and an Item. Item and Resource are marked XmlIgnore, so XmlSerializer
 * leaves them out.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Umbraco.Courier.Core
{
    using Enums;

    public class RepositoryActionResponse
    {
        public string ItemName { get; set;}
        public ItemIdentifier ItemId { get; set; }
        public string SessionKey { get; set; }
        public ItemStatus ItemStatus { get; set; }

        public string ExceptionType { get; set; }
        public string ExceptionMessage { get; set; }
        public string ExceptionStacktrace { get; set; }
        public string ExceptionSource { get; set; }        	

        /// <summary>
        /// Passing true makes any use of this member a compile error, and EditorBrowsable Never
        /// hides it from IntelliSense.
        /// </summary>
        [Obsolete("This property is not used and will be removed", true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string Base64Data { get; set; }
	
        [XmlIgnore]
        public Item Item { get; set; }
        [XmlIgnore]
        public byte[] Resource { get; set; }

        public void LoadException(Exception ex)
        {        	
            // Type.ToString gives the full name, such as "System.InvalidOperationException".
            // StackTrace is null for an exception that was never thrown.
            ExceptionType = ex.GetType().ToString();
            ExceptionMessage = ex.Message; 
            ExceptionSource = ex.Source;
            ExceptionStacktrace = ex.StackTrace;
        }

        public void SetItemMeta(Item i)
        {        	
            // A null item throws NullReferenceException here, before any field is set.
            ItemId = i.ItemId;
            ItemName = i.Name;
            ItemStatus = i.Status;
        }

        [Obsolete("This method is not used and will be removed")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Item GetItem(ExecutionContext executionContext)
        {
            throw new NotImplementedException("This method is not used and will be removed");
        }

        [Obsolete("This method is not used and will be removed", true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte[] GetResource()
        {
            // This decodes Base64Data and throws FormatException on text that is not valid base64.
            return Convert.FromBase64String(Base64Data);
        }

        public void SetItem(Item item)
        {
        }

    	public void SetResource(Resource resource)
    	{
    	}

        public void SetResource(byte[] resource)
        {
        }
    }
}
