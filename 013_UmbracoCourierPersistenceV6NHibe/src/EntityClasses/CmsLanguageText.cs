/*
 * Holds one translated text for a language id and a unique Guid, keyed by the read-only Pk.
 */
using System;

namespace Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses
{
    public class CmsLanguageText : EqualityAndHashCodeProvider<CmsLanguageText, int> {
    
        #region Constructors

        /// <summary>
        /// Pk starts at 0, the base class's unset value, so unsaved texts compare by reference and
        /// keep a reference-based hash code once one is taken.
        /// </summary>
        public CmsLanguageText()
        {
            _pk = 0;
        }

        #endregion

        #region Properties

        /// <summary>
        /// LanguageId is a raw id; there is no language object reference here.
        /// </summary>
        public virtual int LanguageId
        {
            get
            {
                return  _languageId;
            }
            set
            {
                _languageId = value;
            }
        }

        public virtual int Pk
        {
            get
            {
                return  _pk;
            }
        }

        /// <summary>
        /// UniqueId is a plain value and plays no part in equality.
        /// </summary>
        public virtual Guid UniqueId
        {
            get
            {
                return  _uniqueId;
            }
            set
            {
                _uniqueId = value;
            }
        }

        public virtual string Value
        {
            get
            {
                return  _value;
            }
            set
            {
                _value = value;
            }
        }
    
        protected override int PkValue
        {
            get { return Pk; }
        }

        #endregion

        #region Privates
        private int _languageId;
        private int _pk;
        private Guid _uniqueId;
        private string _value;
        #endregion
    }
}
