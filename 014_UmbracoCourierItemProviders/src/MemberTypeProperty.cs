/*
 * Visibility and editability flags for one member type property alias.
 */
namespace Umbraco.Courier.ItemProviders
{
	public class MemberTypeProperty
	{
		public MemberTypeProperty()
		{
		}

		public virtual string Alias { get; set; }
		public virtual bool IsVisible { get; set; }
		public virtual bool IsEditable { get; set; }
	}
}
