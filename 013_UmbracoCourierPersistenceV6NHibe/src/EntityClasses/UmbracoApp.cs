/*
 * Models an app as its display data (alias, icon, name, initial tree alias, sort order) plus two
 * sets linking it to its trees and to its users. Unlike most entities here it is keyed by a
 * string: AppAlias, which is writable, is the value passed to the base class.
 */
using System.Collections.Generic;

namespace Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses
{
    // stores info about an app to which a user can be granted access
    public class UmbracoApp : EqualityAndHashCodeProvider<UmbracoApp, string>
    {
        private ISet<UmbracoAppTree> _umbracoAppTrees;
        private ISet<UmbracoUser2app> _umbracoUser2apps;
        private string _appAlias;
        private string _appIcon;
        private string _appInitWithTreeAlias;
        private string _appName;
        /// <summary>
        /// A byte, so sort positions range from 0 to 255.
        /// </summary>
        private byte _sortOrder;

        public UmbracoApp()
        {
            // Both sets start empty rather than null, so UmbracoAppTrees.Add works on a fresh
            // instance; the setters can still swap in another set or null.
            _umbracoAppTrees = new HashSet<UmbracoAppTree>();
            _umbracoUser2apps = new HashSet<UmbracoUser2app>();
        }

        public virtual string AppAlias
        {
            get { return _appAlias; }
            set { _appAlias = value; }
        }

        public virtual string AppIcon 
        {
            get { return _appIcon; }
            set { _appIcon = value; }
        }

        public virtual string AppInitWithTreeAlias 
        {
            get { return _appInitWithTreeAlias; }
            set { _appInitWithTreeAlias = value; }
        }

        public virtual string AppName 
        {
            get { return _appName; }
            set { _appName = value; }
        }

        public virtual byte SortOrder 
        {
            get { return _sortOrder; }
            set { _sortOrder = value; }
        }

        public virtual ISet<UmbracoAppTree> UmbracoAppTrees
        {
            get { return _umbracoAppTrees; }
            set { _umbracoAppTrees = value; }
        }

        public virtual ISet<UmbracoUser2app> UmbracoUser2apps
        {
            get { return _umbracoUser2apps; }
            set { _umbracoUser2apps = value; }
        }

        protected override string PkValue
        {
            get { return AppAlias; }
        }
    }
}
