/*
 * Holds a macro's settings: alias and name, source strings for XSLT, Python, and a script type and
 * assembly, caching and rendering flags, a refresh rate, and the set of its properties. Equality
 * is keyed on the read-only Id, while the optional UniqueId Guid plays no part in it. Each source
 * field is a separate string, and nothing in the class requires exactly one of them to be set.
 */
using System;
using System.Collections.Generic;

namespace Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses
{
    public class CmsMacro : EqualityAndHashCodeProvider<CmsMacro, int> {
        #region Constructors

        /// <summary>
        /// CmsMacroProperties starts as an empty set so properties can be added at once. Id starts
        /// at 0, which the base class treats as unset: it compares by reference and caches a
        /// reference-based hash code if one is requested then.
        /// </summary>
        public CmsMacro()
        {
            _cmsMacroProperties = new HashSet<CmsMacroProperty>();
            _id = 0;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Read-only key; the class writes _id only in the constructor.
        /// </summary>
        public virtual int Id
        {
            get
            {
                return _id;
            }
        }

        /// <summary>
        /// Nullable, so a macro can exist without a UniqueId.
        /// </summary>
        public virtual Nullable<Guid> UniqueId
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

        public virtual string MacroAlias
        {
            get
            {
                return _macroAlias;
            }
            set
            {
                _macroAlias = value;
            }
        }

        /// <summary>
        /// The caching and rendering flags are independent booleans; the class does not stop
        /// MacroCacheByPage and MacroCachePersonalized from both being true.
        /// </summary>
        public virtual bool MacroCacheByPage
        {
            get
            {
                return _macroCacheByPage;
            }
            set
            {
                _macroCacheByPage = value;
            }
        }

        public virtual bool MacroCachePersonalized
        {
            get
            {
                return _macroCachePersonalized;
            }
            set
            {
                _macroCachePersonalized = value;
            }
        }

        public virtual bool MacroDontRender
        {
            get
            {
                return _macroDontRender;
            }
            set
            {
                _macroDontRender = value;
            }
        }

        public virtual string MacroName
        {
            get
            {
                return  _macroName;
            }
            set
            {
                _macroName = value;
            }
        }

        public virtual string MacroPython
        {
            get
            {
                return  _macroPython;
            }
            set
            {
                _macroPython = value;
            }
        }

        /// <summary>
        /// Stored as given; the class puts no bounds on the refresh rate, so 0 or negative values
        /// pass through.
        /// </summary>
        public virtual int MacroRefreshRate
        {
            get
            {
                return  _macroRefreshRate;
            }
            set
            {
                _macroRefreshRate = value;
            }
        }

        public virtual string MacroScriptAssembly
        {
            get
            {
                return  _macroScriptAssembly;
            }
            set
            {
                _macroScriptAssembly = value;
            }
        }

        public virtual string MacroScriptType
        {
            get
            {
                return  _macroScriptType;
            }
            set
            {
                _macroScriptType = value;
            }
        }

        public virtual bool MacroUseInEditor
        {
            get
            {
                return _macroUseInEditor;
            }
            set
            {
                _macroUseInEditor = value;
            }
        }

        public virtual string MacroXslt
        {
            get
            {
                return  _macroXslt;
            }
            set
            {
                _macroXslt = value;
            }
        }
    
    
    
        /// <summary>
        /// Adding a CmsMacroProperty here does not set that property's CmsMacro, and setting its
        /// CmsMacro does not add it here, so callers keep both sides in step.
        /// </summary>
        public virtual ISet<CmsMacroProperty> CmsMacroProperties
        {
            get
            {
                return _cmsMacroProperties;
            }
            set
            {
                _cmsMacroProperties = value;
            }
        }

        protected override int PkValue
        {
            get { return Id; }
        }

        #endregion

     

        #region Privates

        private ISet<CmsMacroProperty> _cmsMacroProperties;
        private int _id;
        private Nullable<Guid> _uniqueId;
        private string _macroAlias;

        private bool _macroCacheByPage;

        private bool _macroCachePersonalized;

        private bool _macroDontRender;
        private string _macroName;
        private string _macroPython;
        private int _macroRefreshRate;
        private string _macroScriptAssembly;
        private string _macroScriptType;

        private bool _macroUseInEditor;
        private string _macroXslt;

        
        #endregion
    }
}
