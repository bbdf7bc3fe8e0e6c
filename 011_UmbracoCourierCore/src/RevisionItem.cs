using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Umbraco.Courier.Core.Common.Extensions;
using Umbraco.Courier.Core.Enums;
using Umbraco.Courier.Core.ProviderModel;

namespace Umbraco.Courier.Core
{
    /// <summary>
    /// A revision item which is either a provider or artifact item but represents all the content that goes into a revision, the file
    /// contents and it's item id
    /// </summary>
    [Serializable]
    public class RevisionItem : IXmlSerializable
    {
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create this type when reading
        /// a revision back.
        /// </summary>
        public RevisionItem()
        {
        }

        /// <summary>
        /// This will result in a file stream being load from file depending on the state that this object
        /// is in (i.e. it may be deserialized from a revision which is an XML file)
        /// </summary>
        public Stream GetFileStream()
        {
            //NOTE: We are checking if the file contents exist before the abs path because in the case
            // that this is deserialized from a file, the _absPath will be set to the same file & in that case
            // we want to read the file contents instead.
            if (_fileContent != null)
            {
                return new MemoryStream(_fileContent, false);
            }

            if (_absPath.IsNullOrWhiteSpace() == false)
            {
                // The caller owns the returned stream and must dispose it; Deserialize does so
                // with a using block.
                return File.OpenRead(_absPath);
            }

            // Null when there is neither in-memory content nor a path; Deserialize then returns
            // null rather than an item.
            return null;
        }

        private byte[] _fileContent;
        private string _absPath;

        /// <summary>
        /// Return the content of the file
        /// </summary>
        /// <remarks>
        /// This will load the content of the file, if the file is something like an image than this will be loaded into memory 
        /// and saved as a byte[]. It cannot be serialized as an XML element
        /// </remarks>
        [Obsolete("Use GetFileStream instead, this is not used and will be removed in future versions")]
        public byte[] FileContent
        {
            get
            {
                // The first read caches the bytes, so a path set later is ignored; with no path
                // the cached value is an empty array, not null.
                return _fileContent ?? (_fileContent = _absPath.IsNullOrWhiteSpace() ? new byte[] { } : File.ReadAllBytes(_absPath));
            }
            set
            {
                _fileContent = value;
            }
        }

        internal void SetAbsoluteFilePath(string absPath)
        {
            _absPath = absPath;
        }

        /// <summary>
        /// Return the file contents as a base64 string
        /// </summary>
        /// <remarks>
        /// This is used when serializing the contents of the file into XML and can also be used to read it back in if that's required
        /// </remarks>
        public string FileContentAsBase64 { get; set; }

        /// <summary>
        /// The path where the file is stored
        /// </summary>
        /// <remarks>
        /// This is relative to the executing path of Umbraco
        /// </remarks>
        public string FilePath { get; set; }

        /// <summary>
        /// If the content is stored in the package manifest file deliniate it as such
        /// </summary>
        /// <remarks>
        /// Some items will manifest their content as an actual XML file or a resource, some 
        /// will manifest their content inside a file such as a database or other database file.
        /// </remarks>
        public bool InternalFile { get; set; }



        /// <summary>
        /// The <see cref="ItemIdentifier"/> to be committed
        /// </summary>
        /// <remarks>
        /// This includes the name of the item, it's ItemType, artifact type, providerId and if the items has any dependencies on other 
        /// providers
        /// </remarks>
        public ItemIdentifier ItemId { get; set; }

        /// <summary>
        /// Name of the revision
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Deserializes to an instance of an Item object
        /// </summary>
        public Item Deserialize(ExecutionContext executionContext)
        {
            // The provider is resolved before the stream is opened, so a missing provider throws
            // without leaving a file handle open.
            var provider = ItemProviderCollection.Instance.GetProvider(ItemId.ProviderId, executionContext);
            if (provider == null)
                throw new InvalidOperationException("No provider found with id " + ItemId.ProviderId);

            var fs = GetFileStream();
            if (fs == null)
                return null;

            // The stream is disposed once the provider returns, so the provider must finish
            // reading it before returning.
            using (fs)
            {
                return provider.Deserialize(ItemId, fs);
            }
        }

        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(RevisionItem));

        /// <summary>
        /// Returns the simple match identifier for the revision item
        /// </summary>
        [Obsolete("This is not used and should not be used, it will be removed in future versions")]
        public ItemMatch Match(ExecutionContext executionContext)
        {
            throw new NotImplementedException("This is not used and should not be used, it will be removed in future versions");
        }

        [Obsolete("This is not used and should not be used, it will be removed in future versions")]
        public ItemMatch MatchResource()
        {
            throw new NotImplementedException("This is not used and should not be used, it will be removed in future versions");
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            reader.MoveToContent();

            Name = reader.GetAttribute("Name");

            bool internalFile;
            // A missing or unparseable attribute leaves InternalFile unchanged, which is false on
            // a new instance.
            if (bool.TryParse(reader.GetAttribute("InternalFile"), out internalFile))
            {
                InternalFile = internalFile;
            }
            FilePath = reader.GetAttribute("FilePath");
            ItemId = ItemIdentifier.Parse(reader.GetAttribute("ItemId"));

            // This must be read before ReadStartElement, which moves the reader past the element
            // and would change the answer.
            var isEmptyNode = reader.IsEmptyElement;

            //Move from RevisionItem
            reader.ReadStartElement();

            if (!isEmptyNode)
            {
                // A non-empty element is expected to hold exactly one FileContentAsBase64 child;
                // invalid base64 makes the next line throw a FormatException.
                FileContentAsBase64 = reader.ReadElementString("FileContentAsBase64");
                // Setting the content here makes GetFileStream serve it from memory instead of
                // from any path.
                _fileContent = Convert.FromBase64String(FileContentAsBase64);
                reader.ReadEndElement();
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Name", Name);
            // bool.ToString gives "True" or "False", which bool.TryParse in ReadXml accepts.
            writer.WriteAttributeString("InternalFile", InternalFile.ToString());
            writer.WriteAttributeString("FilePath", FilePath);
            writer.WriteAttributeString("ItemId", ItemId.ToString());

            // The content element is written only when a path is set; otherwise the element stays
            // empty and ReadXml reads no content.
            if (_absPath.IsNullOrWhiteSpace() == false)
            {
                // The file is read again on every write, and FileContentAsBase64 is overwritten
                // with the result.
                var encoded = File.ReadAllBytes(_absPath);
                FileContentAsBase64 = Convert.ToBase64String(encoded);
                writer.WriteElementString("FileContentAsBase64", FileContentAsBase64);
            }
        }
    }
}
