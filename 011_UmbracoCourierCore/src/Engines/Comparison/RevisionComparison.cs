/*
 * Sets up a comparison of one named revision between a source and a destination repository. The
 * constructors check that the source provider implements IPackagingTarget and the destination
 * provider implements IExtractionTarget, and throw ExtractionManagerException if not. Overloads
 * that omit a repository build one on the default provider. Each constructor stores the revision
 * alias and then calls initialize. Revision fetches the revision from the source provider on first
 * read and caches it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Umbraco.Courier.Core.Exceptions;
using Umbraco.Courier.Core.Interfaces;
using Umbraco.Courier.Core.ProviderModel;


namespace Umbraco.Courier.Core.Engines.Comparison
{
    public class RevisionComparison : BaseRevisionHandler
    {
        /// <summary>
        /// Cache behind the Revision property. It stays null until Revision is first read.
        /// </summary>
        private Revision m__Revision = null;
        
        public RevisionComparison(Repository source, Repository destination, string revision)
        {
            // If the source cannot package, the exception is thrown before Destination or the
            // alias is set.
            if (source.Provider is IPackagingTarget)
                this.Source = source;
            else
                throw new ExtractionManagerException("This repository does not support remote packaging");

            if (destination.Provider is IExtractionTarget)
                this.Destination = destination;
            else
                throw new ExtractionManagerException("This repository does not support remote extraction");

            // The alias is stored before initialize is called, so it is already set when
            // initialize runs.
            this.m_RevisionAlias = revision;
            this.initialize();
        }
        
        public RevisionComparison(Repository destination, string revision)
        {
            // Unlike the three-argument form, the default-provider source is not checked for
            // IPackagingTarget.
            this.Source = new Repository(RepositoryProviderCollection.Instance.Default);

            if (destination.Provider is IExtractionTarget)
                this.Destination = destination;
            else
                throw new ExtractionManagerException("This repository does not support remote extraction");

            this.m_RevisionAlias = revision;
            this.initialize();
        }

        public RevisionComparison(string revision)
        {
            // Both sides use the default provider, and neither is checked for any capability.
            this.Source = new Repository(RepositoryProviderCollection.Instance.Default);
            this.Destination = new Repository(RepositoryProviderCollection.Instance.Default);

            this.m_RevisionAlias = revision;
            this.initialize();
        }

        /// <summary>
        /// Perform a comparison operation
        /// </summary>
        public void Compare()
        {
            foreach (KeyValuePair<string, RevisionItem> s in this.Revision.GetAllRevisionItems())
            {
                
            }
        }
        
        /// <summary>
        /// If we don't already have this revision
        /// item we need to retrieve it from the repository.
        /// </summary>
        public Revision Revision
        {
            get
            {
                // On first read the revision is fetched from Source using the stored alias. Later
                // reads return the cached object. If the provider returns null, the next read
                // fetches again.
                if (this.m__Revision == null)
                {
                    this.m__Revision = this.Source.Provider.GetRevision(this.m_RevisionAlias);
                    return this.m__Revision;
                }
                return this.m__Revision;               
            }
        }

      


    }
}
