/*
 * Describes a data type: the alias of its property editor, a database type string, its node and
 * its pre-values. The equality key is Pk, which starts at 0 and has no setter, as does NodeId;
 * neither is derived from UmbracoNode.
 */
using System.Collections.Generic;

namespace Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses
{
    public class CmsDataType : EqualityAndHashCodeProvider<CmsDataType, int>
    {
        #region Constructors

        /// <summary>
        /// PreValues starts as an empty set so pre-values can be added at once; a setter can swap
        /// in another set.
        /// </summary>
        public CmsDataType()
        {
            _pk = 0;
            _preValues = new HashSet<CmsDataTypePreValue>();
        }

        #endregion

        #region Properties

        public virtual ISet<CmsDataTypePreValue> PreValues
        {
            get
            {
                return _preValues;
            }
            set
            {
                _preValues = value;
            }
        }

        public virtual string PropertyEditorAlias
        {
            get
            {
                return _propertyEditorAlias;
            }
            set
            {
                _propertyEditorAlias = value;
            }
        }

        public virtual string DbType
        {
            get
            {
                return _dbType;
            }
            set
            {
                _dbType = value;
            }
        }

        /// <summary>
        /// Returns the stored _nodeId as is. It does not read UmbracoNode, so the two can differ.
        /// </summary>
        public virtual int NodeId
        {
            get
            {
                return _nodeId;
            }
        }

        public virtual int Pk
        {
            get
            {
                return _pk;
            }
        }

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
            get { return Pk; }
        }

        #endregion

        #region Privates

        private UmbracoNode _umbracoNode;

        private string _propertyEditorAlias;

        private string _dbType;

        private int _pk;

        private int _nodeId;

        private ISet<CmsDataTypePreValue> _preValues;

        #endregion
    }
}
