/*
 * A tag with its name, group and numeric id.
 */
namespace Umbraco.Courier.ItemProviders
{
    public class Tag
    {
        public Tag()
        {
        }

        public string Name { get; set; }

        /// <summary>
        /// Argument order is group, tag, id; tag becomes Name.
        /// </summary>
        public Tag(string group, string tag, int tagId)
        {
            Name = tag;
            TagId = tagId;
            Group = group;
        }

        public string Group { get; set; }

        public int TagId { get; set; }
    }
}
