/*
 * Member type item that adds per-property visibility and editability to the content type base.
 */
using System.Collections.Generic;

namespace Umbraco.Courier.ItemProviders
{
	public class MemberType : ContentTypeBase
	{
		public MemberType()
		{
			MemberProperties = new List<MemberTypeProperty>();
		}

		public List<MemberTypeProperty> MemberProperties { get; set; }
	}
}
