/*
 * Represents a dictionary entry with a Guid id, a key string, an optional parent Guid and its
 * translated texts.
 */
using System;
using System.Collections.Generic;

namespace Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses
{
    public class CmsDictionary : EqualityAndHashCodeProvider<CmsDictionary, int>
    {
        #region Constructors

        /// <summary>
        /// Equality uses the int Pk, not the Guid Id, so two entries with the same Id but different
        /// Pk are unequal. Pk starts at 0 and has no setter.
        /// </summary>
        public CmsDictionary()
        {
            _pk = 0;
            // Translations start in an empty set, ready for additions.
            _cmsLanguageTexts = new HashSet<CmsLanguageText>();
        }

        #endregion

        #region Properties

        public virtual Guid Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        public virtual string Key
        {
            get
            {
                return _key;
            }
            set
            {
                _key = value;
            }
        }

        /// <summary>
        /// Nullable, so an entry can have no parent Guid. The parent is stored as an id only, with
        /// no object reference.
        /// </summary>
        public virtual Nullable<Guid> Parent
        {
            get
            {
                return _parent;
            }
            set
            {
                _parent = value;
            }
        }

        public virtual int Pk
        {
            get
            {
                return _pk;
            }
        }

        public virtual ISet<CmsLanguageText> CmsLanguageTexts
        {
            get
            {
                return _cmsLanguageTexts;
            }
            set
            {
                _cmsLanguageTexts = value;
            }
        }

        protected override int PkValue
        {
            get { return Pk; }
        }

        #endregion

        #region Privates

        private Guid _id;
        private string _key;
        private Nullable<Guid> _parent;
        private int _pk;
        private ISet<CmsLanguageText> _cmsLanguageTexts;

        #endregion
    }
}
