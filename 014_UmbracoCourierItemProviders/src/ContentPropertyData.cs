/*
 * Holds the property values of one content or media node and builds a hash that also covers those
 * values, which the base item hash skips. GetHash writes several things into a memory stream and
 * then checksums the stream: the base hash, the content type alias, and, in alias order, each
 * non-null property's checksummed value, DB type, data type and, when supported, unique id. A
 * non-empty result is cached in _hash, so later edits to Data or ContentTypeAlias do not change
 * what GetHash returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Core;
using Umbraco.Core.Configuration;
using Umbraco.Courier.Core;
using System.IO;
using System.Text;
using Umbraco.Courier.Core.Logging;
using Umbraco.Courier.Core.Helpers;
using System.Configuration;
using System.Web.Configuration;
using Umbraco.Courier.Persistence;

namespace Umbraco.Courier.ItemProviders
{
    /// <summary>
    /// Class that stores property data for articles and media
    /// </summary>
    public class ContentPropertyData : Item
    {
        /// <summary>
        /// Holds the calculated hash value
        /// </summary>
        private string _hash;

        public ContentPropertyData()
        {
            // Starts with an empty list so GetHash can enumerate Data on a new instance without a
            // null check.
            this.Data = new List<ContentProperty>();
        }

        /// <summary>
        /// The unique id of the content
        /// </summary>
        public Guid ContentUniqueId { get; set; }        

        /// <summary>
        /// Excluded from the reflective base hash; GetHash writes these values itself.
        /// </summary>
        [HashIgnore]
        public List<ContentProperty> Data { get; set; }

        public Guid NodeObjectType { get; set; }

        public string ContentTypeAlias { get; set; }

        public bool Published { get; set; }
        /// <summary>
        /// override to include the property data, which the base hash ignores
        /// </summary>
        /// <returns></returns>
        public override string GetHash()
        {
            // Cache hash locally 
            if (_hash != null)
                return _hash;
            
            using (var ms = new MemoryStream())
            {
                using (var sw = new InvariantStreamWriter(ms, false))
                {
                    sw.Write(base.GetHash());
                    sw.Write(ContentTypeAlias);
                    // Sorting by alias makes the hash independent of list order: properties [b, a]
                    // and [a, b] produce the same stream.
                    foreach(var prop in Data.OrderBy(x=>x.Alias))
                    {
                        // A property with a null value writes nothing, not even its types, so it
                        // hashes the same as a property that is absent.
                        if(prop.Value != null)
                        {
                            var f = prop.Value as IFormattable;
                
                            // Formattable values such as numbers and dates are formatted with the
                            // writer's format provider rather than the thread's default. Each
                            // value is reduced to its own checksum before writing, so long values
                            // add only a fixed-size entry.
                            sw.Write(f != null ? IO.CheckSumFromString(f.ToString(null, sw.FormatProvider), true) : IO.CheckSumFromString(prop.Value.ToString(), true));
                            sw.Write(prop.DBType);
                            sw.Write(prop.DataType);
                            // Property unique ids are written only when the running Umbraco
                            // version gives property types unique ids.
                            if (UmbracoCompatibilityHelper.PropertyTypesHaveUniqueIds)
                            {
                                sw.Write(prop.UniqueId);
                            }
                        }
                    }

                    // Flush before reading ms; without it, buffered text would be missing from
                    // both the debug log and the checksum.
                    sw.Flush();

                    // R327 - if Deploy's debug mode is on, log, the *unhashed* version in debug mode to enable debugging
                    var debugSetting = ConfigurationManager.AppSettings["DeployHashDebug"];
                    // Only the exact lowercase string true turns logging on; True or TRUE leave it
                    // off.
                    if (!string.IsNullOrWhiteSpace(debugSetting) && debugSetting == "true")
                    {
                        CourierLogHelper.Info<ContentPropertyData>("DEBUG HASH: " + Encoding.UTF8.GetString(ms.ToArray()));
                    }                

                    var result = IO.CheckSumFromStream(ms);
                    // An empty or whitespace checksum is returned as empty and is not cached, so
                    // the next call computes the hash again.
                    if (result.IsNullOrWhiteSpace())
                        return string.Empty;
                    else
                        _hash = result;
                    
                    return _hash;
                }                
            }            
        }

    }
}
