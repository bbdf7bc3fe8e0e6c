/*
 * Holds one stylesheet property: an alias, a value, a nullable editor flag, a node id and a link
 * to the node. Equality is reference identity, and the hash mixes the default object hash with
 * NodeId.
 */
using System;

namespace Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses
{
	/// <summary>
	/// Object representation of Cms_StylesheetProperty table.
	/// </summary>
	public class CmsStylesheetProperty 
	{
		#region Fields

		private UmbracoNode _umbracoNode;
		private int _nodeId;
		private string _stylesheetPropertyAlias;
		/// <summary>
		/// As a nullable, the flag can be true, false or unset, so callers need HasValue or
		/// GetValueOrDefault before using it as a plain bool.
		/// </summary>
		private bool? _stylesheetPropertyEditor;
		private string _stylesheetPropertyValue;
	
		#endregion

		#region Constructors
		public CmsStylesheetProperty() {}

		#endregion
		#region Methods

		public override bool Equals(object obj)
		{ return Object.ReferenceEquals(this, obj); }

		
		public override int GetHashCode()
		{
			int hash = base.GetHashCode();
			// NodeId feeds the hash, so it must not change while the property sits in a hash-based
			// set.
			hash ^= this.NodeId.GetHashCode();
			return hash;
		}
		#endregion

		#region Public Properties

		public virtual int NodeId
		{
			get { return _nodeId; }
			set { _nodeId = value; }
		}
		
		public virtual string StylesheetPropertyAlias
		{
			get { return _stylesheetPropertyAlias; }
			set { _stylesheetPropertyAlias = value; }
		}

		public virtual bool? StylesheetPropertyEditor
		{
			get { return _stylesheetPropertyEditor; }
			set { _stylesheetPropertyEditor = value; }
		}
		
		public virtual string StylesheetPropertyValue
		{
			get { return _stylesheetPropertyValue; }
			set { _stylesheetPropertyValue = value; }
		}

		public virtual UmbracoNode UmbracoNode
		{
			get { return _umbracoNode; }
			set { _umbracoNode = value; }
		}


		#endregion
	}
}
