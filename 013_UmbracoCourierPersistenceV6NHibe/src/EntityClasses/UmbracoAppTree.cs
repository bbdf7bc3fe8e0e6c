/*
 * Describes one tree inside an app: handler assembly and type, icons, title, flags and sort order,
 * identified by the pair of AppAlias and TreeAlias. The pair is built into a Tuple on the first
 * read of PkValue and reused from then on.
 */
using System;
using System.Threading;

namespace Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses
{
    public class UmbracoAppTree : EqualityAndHashCodeProvider<UmbracoAppTree, Tuple<string, string>>
    {
        //part of the pk
        private string _appAlias;
        private string _action;
        //part of the pk
        private string _treeAlias;
        private string _treeHandlerAssembly;
        private string _treeHandlerType;
        private string _treeIconClosed;
        private string _treeIconOpen;
        private bool _treeInitialize;
        private bool _treeSilent;
        private byte _treeSortOrder;
        private string _treeTitle;
        /// <summary>
        /// Caches the key tuple; Lazy runs the factory once and returns the same object afterwards.
        /// </summary>
        private readonly Lazy<Tuple<string, string>> _pkValue; 

        public UmbracoAppTree()
        {
            // The tuple is captured on first use, so AppAlias and TreeAlias must be set before
            // PkValue is read. For example, if PkValue is read while AppAlias is "content" and
            // AppAlias is later set to "media", the key is still ("content", TreeAlias).
            // LazyThreadSafetyMode.None runs the factory without any locking.
            _pkValue = new Lazy<Tuple<string, string>>(() => new Tuple<string, string>(AppAlias, TreeAlias), LazyThreadSafetyMode.None);
        }

        public virtual string Action 
        {
            get { return _action; }
            set { _action = value; }
        }

        public virtual string TreeAlias 
        {
            get { return _treeAlias; }
            set { _treeAlias = value; }
        }

        public virtual string TreeHandlerAssembly 
        {
            get { return _treeHandlerAssembly; }
            set { _treeHandlerAssembly = value; }
        }

        public virtual string TreeHandlerType 
        {
            get { return _treeHandlerType; }
            set { _treeHandlerType = value; }
        }

        public virtual string TreeIconClosed 
        {
            get { return _treeIconClosed; }
            set { _treeIconClosed = value; }
        }

        public virtual string TreeIconOpen 
        {
            get { return _treeIconOpen; }
            set { _treeIconOpen = value; }
        }

        public virtual bool TreeInitialize 
        {
            get { return _treeInitialize; }
            set { _treeInitialize = value; }
        }

        public virtual bool TreeSilent 
        {
            get { return _treeSilent; }
            set { _treeSilent = value; }
        }

        public virtual byte TreeSortOrder 
        {
            get { return _treeSortOrder; }
            set { _treeSortOrder = value; }
        }

        public virtual string TreeTitle 
        {
            get { return _treeTitle; }
            set { _treeTitle = value; }
        }

        public virtual string AppAlias
        {
            get { return _appAlias; }
            set { _appAlias = value; }
        }

        /// <summary>
        /// Tuple compares both parts by value, so two separate instances with equal aliases give
        /// equal keys.
        /// </summary>
        protected override Tuple<string, string> PkValue
        {
            get { return _pkValue.Value; }
        }
    }
}
