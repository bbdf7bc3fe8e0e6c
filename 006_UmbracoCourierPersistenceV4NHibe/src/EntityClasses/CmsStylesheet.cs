/*
 * Holds a stylesheet's file name, its content text, a node id and a link to the node. Equality is
 * reference identity, and the hash mixes the default object hash with NodeId, so NodeId must stay
 * fixed while the instance is in a hash-based set.
 */
using System;

namespace Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses
{
	/// <summary>
	/// Object representation of Cms_Stylesheet table.
	/// </summary>
	public class CmsStylesheet 
	{
		#region Fields

		private UmbracoNode _umbracoNode;
		private string _content;
		private string _filename;
		private int _nodeId;
		#endregion

		#region Constructors
		public CmsStylesheet() {}

		#endregion
		#region Methods

		public override bool Equals(object obj)
		{ return Object.ReferenceEquals(this, obj); }

		
		public override int GetHashCode()
		{
			int hash = base.GetHashCode();
			hash ^= this.NodeId.GetHashCode();
			return hash;
		}
		#endregion

		#region Public Properties

		public virtual string Content
		{
			get { return _content; }
			set { _content = value; }
		}
		
		public virtual string Filename
		{
			get { return _filename; }
			set { _filename = value; }
		}

		/// <summary>
		/// Kept as a plain int beside the UmbracoNode link, and setting one does not update the
		/// other.
		/// </summary>
		public virtual int NodeId
		{
			get { return _nodeId; }
			set { _nodeId = value; }
		}

		public virtual UmbracoNode UmbracoNode
		{
			get { return _umbracoNode; }
			set { _umbracoNode = value; }
		}


		#endregion
	}
}
