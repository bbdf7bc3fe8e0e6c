/*
 * Holds a fixed set of named GUID values as public static fields of a static class, which callers
 * read directly and compare against stored identifiers by value.
 */
using System;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Helpers
{
    /// <summary>
    /// The Obsolete attribute is given no message, so each reference to this class is flagged as
    /// deprecated but still builds.
    /// </summary>
    [Obsolete]
    public static class NodeObjectTypes_
{
	/// <summary>
	/// Each field is set once by the type's static initializer before first use, and the string is
	/// parsed case-insensitively.
	/// </summary>
	public static Guid ContentItem = new Guid("10E2B09F-C28B-476D-B77A-AA686435E44A");
	public static Guid ContentItemType = new Guid("7A333C54-6F43-40A4-86A2-18688DC7E532");
	public static Guid DataType = new Guid("30A2A501-1978-4DDB-A57B-F7EFED43BA3C");
	public static Guid Document = new Guid("C66BA18E-EAF3-4CFF-8A22-41B16D66A972");
	public static Guid DocumentType = new Guid("A2CB7800-F571-4787-9638-BC48539A0EFB");
	public static Guid Media = new Guid("B796F64C-1F99-4FFB-B886-4BF4BC011A9C");
	public static Guid MediaType = new Guid("4EA4382B-2F5A-4C2B-9587-AE9B3CF3602E");
	public static Guid Member = new Guid("39EB0F98-B348-42A1-8662-E7EB18487560");
	public static Guid MemberGroup = new Guid("366E63B9-880F-4E13-A61C-98069B029728");
	public static Guid MemberType = new Guid("9B5416FB-E72F-45A9-A07B-5A9A2709CE43");
	public static Guid RecycleBin = new Guid("01BB7FF2-24DC-4C0C-95A2-C24EF72BBAC8");
	public static Guid ROOT = new Guid("EA7D8624-4CFE-4578-A871-24AA946BF34D");
	public static Guid Stylesheet = new Guid("9F68DA4F-A3A8-44C2-8226-DCBD125E4840");
	public static Guid StylesheetProperty = new Guid("5555DA4F-A123-42B2-4488-DCDFB25E4111");
	public static Guid Template = new Guid("6FBDE604-4178-42CE-A10B-8A2600A2F07D");
}
}
