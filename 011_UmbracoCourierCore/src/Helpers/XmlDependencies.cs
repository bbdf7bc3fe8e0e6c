using System.Collections.Generic;
using System.IO;
using System.Xml;
using Umbraco.Courier.Core.Enums;

namespace Umbraco.Courier.Core.Helpers
{
    /// <summary>
    /// Helper class for returning Xml with replaced Ids
    /// </summary>
    public class XmlDependencies
    {
        /// <summary>
        /// Replaces Ids in the Xml based on an xpath
        /// </summary>
        /// <param name="xml"></param>
        /// <param name="xPath"></param>
        /// <param name="direction"></param>
        /// <returns></returns>
        public static string ReplaceIds(string xml, string xPath, IdentifierReplaceDirection direction, ExecutionContext context)
        {
            // An empty attribute name means node text is replaced, not an attribute.
            List<string> replacedIds;
            return ReplaceIds(xml, xPath, string.Empty, direction, out replacedIds, context);
        }

        public static string ReplaceIds(string xml, string xPath, IdentifierReplaceDirection direction, out List<string> replacedIds, ExecutionContext context)
        {
            return ReplaceIds(xml, xPath, string.Empty, direction, out replacedIds, context);
        }

        /// <summary>
        /// Replaces Ids in the Xml based on an xpath
        /// </summary>
        /// <param name="xml"></param>
        /// <param name="xPath"></param>
        /// <param name="direction"></param>
        /// <param name="replacedIds"></param>
        /// <returns></returns>
        public static string ReplaceIds(string xml, string xPath, string attribute, IdentifierReplaceDirection direction, out List<string> replacedIds, ExecutionContext context)
        {
            // Empty or null xml comes back unchanged with an empty replaced list and is not
            // parsed.
            var replaced = new List<string>();
            if (string.IsNullOrEmpty(xml))
            {
                replacedIds = replaced;
                return xml;
            }
            var xmlDoc = new XmlDocument();
            // Null resolver stops external entities and DTDs from being fetched during parsing.
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(xml);
            var nodes = xmlDoc.SelectNodes(xPath);

            foreach (XmlNode node in nodes)
            {
                if (!string.IsNullOrEmpty(attribute))
                {
                    //get the source attribute
                    var sourceAttribute = node.Attributes[attribute];
                    if (sourceAttribute != null)
                    {
                        var currentValue = sourceAttribute.Value;
                        // Only changed values are recorded. replacedIds holds the new ids, and
                        // duplicates are kept.
                        var newValue = Dependencies.ConvertIdentifier(currentValue, direction, context);
                        if (newValue != currentValue)
                        {
                            //store the replaced Id
                            replaced.Add(newValue);
                            sourceAttribute.Value = newValue;
                        }
                    }
                }
                else
                {
                    var currentValue = Xml.GetNodeValue(node);
                    var newValue = Dependencies.ConvertIdentifier(currentValue, direction, context);
                    if (newValue != currentValue)
                    {
                        //store the replaced Id
                        replaced.Add(newValue);
                        node.InnerText = newValue;
                    }
                }

            }

            replacedIds = replaced;
            // Returns the reserialized document, so formatting can differ from the input even when
            // nothing was replaced.
            return xmlDoc.OuterXml;
        }

        /// <summary>
        /// Evaluates the xpath for the caller and based on an optional XAttribute name
        /// to resolve the correct virtual path and extracts a list of those resources
        /// found in the xml
        /// </summary>
        /// <param name="xml"></param>
        /// <param name="xPath"></param>
        /// <param name="attribute"></param>
        public static List<string> FindResources(string xml, string xPath, string attribute)
        {
            // No empty-input guard here: null or empty xml makes LoadXml throw.
            var resources = new List<string>();

            var xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(xml);
            var nodes = xmlDoc.SelectNodes(xPath);

            foreach (XmlNode node in nodes)
            {
                if (!string.IsNullOrEmpty(attribute))
                {
                    //get the source attribute
                    var sourceAttribute = node.Attributes[attribute];
                    if (sourceAttribute != null)
                    {
                        string currentValue = sourceAttribute.Value;
                        // A value counts as a resource only if it has a slash, has no scheme
                        // separator, and maps to an existing file on disk. The same value can be
                        // added more than once.
                        if (currentValue.Contains("/") && // must contain a slash
                            !currentValue.Contains("://") && // not a virtual file
                            File.Exists(Context.Current.MapPath(currentValue)) // the file must exist
                            )
                        {
                            //add the path to the list
                            resources.Add(currentValue);
                        }
                        
                    }
                }
                else
                {
                    var currentValue = Xml.GetNodeValue(node);
                    if (currentValue.Contains("/") && // must contain a slash
                            !currentValue.Contains("://") && // not a virtual file
                            File.Exists(Context.Current.MapPath(currentValue)) // the file must exist
                            )
                    {
                        //add the path to the list
                        resources.Add(currentValue);
                    }
                }

            }

            return resources;

        }

        /// <summary>
        /// Loads a Xml document from a string
        /// </summary>
        /// <param name="xml"></param>
        public static XmlDocument  LoadXml(string xml)
        {
            var xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            try
            {
                xmlDoc.LoadXml(xml);
                return xmlDoc;
            }
            catch
            {
                // Any parse failure yields null, so callers must check for null rather than catch.
                return null;
            }
        }

    }
}
