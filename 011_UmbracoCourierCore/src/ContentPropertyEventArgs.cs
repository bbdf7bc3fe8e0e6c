using System.ComponentModel;

namespace Umbraco.Courier.Core
{
    /// <summary>
    /// Handlers can set the Cancel flag inherited from CancelEventArgs. The code that raises the
    /// event decides what that flag does.
    /// </summary>
    public class ContentPropertyEventArgs : CancelEventArgs
    {
        private readonly Item m_item;
        private readonly string m_propertyAlias;

        /// <summary>
        /// Constructs an event argument instance.
        /// </summary>
        /// <param name="item">The <see cref="Item"/> being copied.</param>
        /// <param name="contentPropertyAlias">The alias of the content property being copied.</param>
        public ContentPropertyEventArgs(Item item, string contentPropertyAlias)
        {
            m_propertyAlias = contentPropertyAlias;
            m_item = item;
            
        }

        /// <summary>
        /// The alias of the content property.
        /// </summary>
        public string ContentPropertyAlias
        { get { return m_propertyAlias; } }

        /// <summary>
        /// The item that the content property belongs to.
        /// </summary>
        public Item Item
        { get { return m_item; } }
    }
}
