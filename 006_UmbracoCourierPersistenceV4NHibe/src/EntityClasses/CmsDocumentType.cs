/*
 * Holds a default flag, a template node id and a link to a node, with no key of its own. Equals
 * uses reference identity and GetHashCode uses the default object hash, so two instances pointing
 * at the same node and template are still distinct in sets.
 */
using System;

namespace Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses
{
	/// <summary>
	/// Object representation of Cms_DocumentType table.
	/// </summary>
	public class CmsDocumentType 
	{
		#region Fields

		private UmbracoNode _umbracoNode;
		private bool _isDefault;
		private int _templateNodeId;
	
		#endregion

		#region Constructors
		
		public CmsDocumentType()
		{}

		#endregion

		#region Methods

		public override bool Equals(object obj)
		{ return Object.ReferenceEquals(this, obj); }

		
		public override int GetHashCode()
		{
			int hash = base.GetHashCode();
			return hash;
		}
		
		#endregion

		#region Public Properties

		public virtual bool IsDefault
		{
			get { return _isDefault; }
			set { _isDefault = value; }
		}
		
		public virtual int TemplateNodeId
		{
			get { return _templateNodeId; }
			set { _templateNodeId = value; }
		}

		public virtual UmbracoNode UmbracoNode
		{
			get { return _umbracoNode; }
			set { _umbracoNode = value; }
		}


		#endregion
	}
}
