/*
 * Describes one macro parameter: alias, display name, editor alias, sort order and an optional
 * Guid. It has a back-reference to its CmsMacro, and equality is keyed on the read-only Id.
 */
using System;

namespace Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses
{
    public class CmsMacroProperty : EqualityAndHashCodeProvider<CmsMacroProperty, int>
    {
        #region Constructors

        /// <summary>
        /// Id starts at 0 and has no setter; at 0 the base class compares by reference.
        /// </summary>
        public CmsMacroProperty()
        {
            _id = 0;
        }

        #endregion

        #region Properties

        public virtual int Id
        {
            get
            {
                return _id;
            }
        }

        /// <summary>
        /// Nullable and outside equality; two properties with the same UniqueId but different Id
        /// are unequal.
        /// </summary>
        public virtual Nullable<Guid> UniqueId
        {
            get
            {
                return _uniqueId;
            }
            set
            {
                _uniqueId = value;
            }
        }

        public virtual string EditorAlias
        {
            get
            {
                return _editorAlias;
            }
            set
            {
                _editorAlias = value;
            }
        }

        public virtual string MacroPropertyAlias
        {
            get
            {
                return _macroPropertyAlias;
            }
            set
            {
                _macroPropertyAlias = value;
            }
        }

        public virtual string MacroPropertyName
        {
            get
            {
                return _macroPropertyName;
            }
            set
            {
                _macroPropertyName = value;
            }
        }

        /// <summary>
        /// A byte, so the sort order runs from 0 to 255. An int must be cast to assign it, and in
        /// an unchecked context 256 wraps to 0.
        /// </summary>
        public virtual byte MacroPropertySortOrder
        {
            get
            {
                return _macroPropertySortOrder;
            }
            set
            {
                _macroPropertySortOrder = value;
            }
        }

        #endregion

        #region Relations
        /// <summary>
        /// Setting CmsMacro does not add this property to that macro's CmsMacroProperties set, so
        /// the caller must update both sides.
        /// </summary>
        public virtual CmsMacro CmsMacro
        {
            get
            {
                return _cmsMacro;
            }
            set
            {
                _cmsMacro = value;
            }
        }

        protected override int PkValue
        {
            get { return Id; }
        }

        #endregion

        #region Privates
        private CmsMacro _cmsMacro;
        private int _id;
        private Nullable<Guid> _uniqueId;
        private string _editorAlias;
        private string _macroPropertyAlias;
        private string _macroPropertyName;
        private byte _macroPropertySortOrder;

        #endregion
    }
}
