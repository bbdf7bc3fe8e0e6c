/*
 * Carries one template: its alias, design text, an optional master value and the node it belongs
 * to, keyed by Pk.
 */
namespace Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses
{
    public class CmsTemplate : EqualityAndHashCodeProvider<CmsTemplate, int>
    {
        private UmbracoNode _umbracoNode;
        //template id
        private int _pk;
        private string _alias;
        private string _design;
        /// <summary>
        /// Nullable, so a template without a master stores null rather than 0.
        /// </summary>
        private int? _master;

        public CmsTemplate()
        {
            _pk = 0;
        }

        public virtual string Alias 
        {
            get { return _alias; }
            set { _alias = value; }
        }

        public virtual string Design 
        {
            get { return _design; }
            set { _design = value; }
        }

        public virtual int? Master 
        {
            get { return _master; }
            set { _master = value; }
        }

        /// <summary>
        /// Read-only, so it stays 0 from the constructor unless _pk is written directly; PkValue
        /// returns it as the key.
        /// </summary>
        public virtual int Pk
        {
            get { return _pk; }
        }

        public virtual UmbracoNode UmbracoNode 
        {
            get { return _umbracoNode; }
            set { _umbracoNode = value; }
        }

        protected override int PkValue
        {
            get { return Pk; }
        }
    }
}
