/*
 * Binds the generic content-type composition helper to document types by supplying their node
 * object type, and offers a named call that returns the inherited All result for the given
 * session.
 */
using System;
using System.Collections.Generic;
using NHibernate;
using NHibernate.Criterion;
using Umbraco.Courier.Core;
using Umbraco.Courier.ItemProviders;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Helpers
{
	public class DocumentTypeHelper : ContentTypeCompositionHelper<DocumentType>
	{
		public DocumentTypeHelper(ExecutionContext executionContext)
			: base(executionContext)
		{ }

		protected override Guid UmbracoNodeObjectType
		{
			get { return UmbracoNodeObjectTypeIds.DocumentType; }
		}
		/// <summary>
		/// Gets all DocumentTypes
		/// </summary>
		/// <param name="session">The session to use.</param>
		/// <returns>A list of CmsContentTypes.</returns>
		public IList<CmsContentType> GetAllDocumentTypes(ISession session)
		{
			// Simply forwards to the inherited All, so no extra filtering or caching happens here.
			return All(session);
		}
	}
}
