/*
 * Holds a redirect entry, identified by a Guid Id: a URL, its hash, the target content key and a
 * UTC creation time. Unlike the other entities here, it implements its own equality and compares
 * only Id.
 */
namespace Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses {
    using System;

    public class UmbracoRedirectUrl {
        private Guid _id;
        private DateTime _createDateUtc;
        private string _url;
        private Guid _contentKey;
        private string _urlHash;
        #region Constructors

        public UmbracoRedirectUrl() {
        }
        #endregion

        #region Public Methods

        public override int GetHashCode() {
            // Seeds the hash with 17 and XORs in the hash of Id, so the result depends only on Id.
            // For example, an Id hash of 5 gives 17 ^ 5 = 20.
            int hashCode = 17;
            unchecked {
                 hashCode ^= Id.GetHashCode();
            }
            return hashCode;
        }

        public override bool Equals(object obj) {
            if (obj == null) {
                return false;
            }

            // The as-cast also accepts subclasses, so a lazy-loading proxy of the same row
            // compares equal to the loaded instance.
            UmbracoRedirectUrl other = obj as UmbracoRedirectUrl;
            if (other == null) {
                return false;
            }

            // The URL, hash, content key and date are ignored: two instances with the same Id are
            // equal even if those differ.
            return Id == other.Id;
        }
        #endregion

        #region Public Properties

        public virtual Guid Id {
            get { return _id; }
            set { _id = value; }
        }

        public virtual DateTime CreateDateUtc {
            get { return _createDateUtc; }
            set { _createDateUtc = value; }
        }

        public virtual string Url {
            get { return _url; }
            set { _url = value; }
        }

        public virtual Guid ContentKey {
            get { return _contentKey; }
            set { _contentKey = value; }
        }

        public virtual string UrlHash {
            get { return _urlHash; }
            set { _urlHash = value; }
        }
        #endregion
    }
}
