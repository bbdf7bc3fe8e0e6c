/*
 * Stores a language as its culture name and ISO code, identified by a short Id that starts at 0.
 */
namespace Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses
{
    public class UmbracoLanguage : EqualityAndHashCodeProvider<UmbracoDomain, int>
    {
        //languages id
        private short _id;
        private string _languageCultureName;
        private string _languageIsocode;

        public UmbracoLanguage()
        {
            _id = 0;
        }

        public virtual short Id
        {
            get { return _id; }
        }

        public virtual string LanguageCultureName 
        {
            get { return _languageCultureName; }
            set { _languageCultureName = value; }
        }

        public virtual string LanguageIsocode 
        {
            get { return _languageIsocode; }
            set { _languageIsocode = value; }
        }

        /// <summary>
        /// The short Id widens to int, so Id 3 reports key 3; the conversion is implicit and loses
        /// no data.
        /// </summary>
        protected override int PkValue
        {
            get { return Id; }
        }
    }
}
