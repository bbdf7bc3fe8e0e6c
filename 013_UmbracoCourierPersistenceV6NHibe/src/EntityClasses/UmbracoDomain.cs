/*
 * Holds one domain binding: the host name, the node it points at and an optional default language
 * id, keyed by the read-only Id.
 */
namespace Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses
{
    public class UmbracoDomain : EqualityAndHashCodeProvider<UmbracoDomain, int>
    {
        private UmbracoNode _umbracoNode;
        //language id
        private int? _domainDefaultLanguage;
        private string _domainName;
        private int _id;

        public UmbracoDomain()
        {
            _id = 0;
        }

        /// <summary>
        /// A nullable int, so a domain without a default language keeps null; the value is an id,
        /// not an UmbracoLanguage object.
        /// </summary>
        public virtual int? DomainDefaultLanguage 
        {
            get { return _domainDefaultLanguage; }
            set { _domainDefaultLanguage = value; }
        }

        public virtual string DomainName 
        {
            get { return _domainName; }
            set { _domainName = value; }
        }

        public virtual int Id
        {
            get { return _id; }
        }

        public virtual UmbracoNode UmbracoNode
        {
            get { return _umbracoNode; }
            set { _umbracoNode = value; }
        }

        protected override int PkValue
        {
            get { return Id; }
        }
    }
}
