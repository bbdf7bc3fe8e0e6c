using Umbraco.Courier.Core;

namespace Umbraco.Courier.ItemProviders
{
    /// <summary>
    /// Templates are compared by alias and parent alias, so database ids, paths and the design text
    /// do not affect the hash.
    /// </summary>
    public class Template :
        Item
    {
        /// <summary>
        /// Resources are left out of the hash, so only the non-ignored properties below decide
        /// whether templates differ.
        /// </summary>
        [HashIgnore]
        public override ResourceCollection Resources
        {
            get
            {
                return base.Resources;
            }
            set
            {
                base.Resources = value;
            }
        }

        /// <summary>
        /// Ignore this as the dependency contains the full parent templating path but we're only interested in comparing the master template alias, not the entire path
        /// </summary>
        [HashIgnore]
        public override DependencyCollection Dependencies
        {
            get
            {
                return base.Dependencies;
            }
            set
            {
                base.Dependencies = value;
            }
        }

        public string Alias { get; set; }

        [HashIgnore]
        public string MasterPagePath { get; set; }

        public string ParentTemplateAlias { get; set; }

        
        /// <summary>
        /// Not used any longer except for migration path.
        /// We don't do an explicit comparison of the master template because it's the same as the parent template alias.
        /// </summary>
        [HashIgnore]
        public int ParentTemplateId { get; set; }

        /// <summary>
        /// I have explicitly added this as hash ignore since it is unecessary
        /// </summary>
        /// <remarks>
        /// Putting this here to ignore because we're using the Alias as the unique way to track
        /// these items!
        /// </remarks>
        [HashIgnore]
        public int Id { get; set; }

        /// <summary>
        /// Still hashed, so a change in the template file is caught even though Design itself is
        /// ignored.
        /// </summary>
        public string MasterPageHash { get; set; }

        /// <summary>
        /// Gets/sets the template design content
        /// </summary>
        [HashIgnore]
        public string Design { get; set; }
    }
}
