/*
 * Stores one property value for a node and version, with one nullable field per storage kind
 * (date, int, decimal and two string columns). It links to the property type and the node, and
 * equality is keyed on the read-only Id.
 */
using System;

namespace Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses
{
    public class CmsPropertyData : EqualityAndHashCodeProvider<CmsPropertyData, int> {
    
        #region Constructors

        /// <summary>
        /// Id starts at 0 with no setter. At 0 the base class compares by reference, so unsaved
        /// values with identical data are unequal.
        /// </summary>
        public CmsPropertyData()
        {
            _id = 0;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The data fields are independent and nullable; nothing here ensures that only one is
        /// filled or that the filled one matches the property type.
        /// </summary>
        public virtual DateTime? DataDate
        {
            get
            {
                return  _dataDate;
            }
            set
            {
                _dataDate = value;
            }
        }

        public virtual int? DataInt
        {
            get
            {
                return  _dataInt;
            }
            set
            {
                _dataInt = value;
            }
        }

        public virtual decimal? DataDecimal
        {
            get
            {
                return _dataDecimal;
            }
            set
            {
                _dataDecimal = value;
            }
        }

        public virtual string DataNtext
        {
            get
            {
                return  _dataNtext;
            }
            set
            {
                _dataNtext = value;
            }
        }

        public virtual string DataNvarchar
        {
            get
            {
                return  _dataNvarchar;
            }
            set
            {
                _dataNvarchar = value;
            }
        }

        public virtual int Id
        {
            get
            {
                return _id;
            }
        }

        /// <summary>
        /// Nullable, so a value can carry no version. It is a raw Guid, not a reference to
        /// CmsContentVersion.
        /// </summary>
        public virtual Guid? VersionId
        {
            get
            {
                return  _versionId;
            }
            set
            {
                _versionId = value;
            }
        }

        public virtual CmsPropertyType CmsPropertyType
        {
            get
            {
                return _cmsPropertyType;
            }
            set
            {
                _cmsPropertyType = value;
            }
        }
    
        /// <summary>
        /// The node link is kept apart from the version Guid, and the class does not check that
        /// they belong together.
        /// </summary>
        public virtual UmbracoNode UmbracoNode
        {
            get
            {
                return _umbracoNode;
            }
            set
            {
                _umbracoNode = value;
            }
        }

        protected override int PkValue
        {
            get { return Id; }
        }

        #endregion

        #region Privates
        private CmsPropertyType _cmsPropertyType;
        private UmbracoNode _umbracoNode;
        private DateTime? _dataDate;
        private int? _dataInt;
        private decimal? _dataDecimal;
        private string _dataNtext;
        private string _dataNvarchar;
        private int _id;
        private Guid? _versionId;

        #endregion
    }
}
