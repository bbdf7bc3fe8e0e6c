using System;
using System.Collections.Generic;
using System.Xml;
using Umbraco.Courier.Core.Helpers;
using Umbraco.Courier.Core.ProviderModel;

namespace Umbraco.Courier.Core.Collections
{
    /// <summary>
    /// Compare
    /// </summary>
    public class CompareList : Dictionary<String, Compare>
    {
        /// <summary>
        /// Adds the specified c.
        /// </summary>
        /// <param name="c">The c.</param>
        public void Add(Compare c)
        {

            // Keyed by the string form of ItemId; the first Compare added for an id wins and later
            // ones are dropped silently.
            if (!this.ContainsKey(c.ItemId.ToString()))
                this.Add(c.ItemId.ToString(), c);
            
        }

       

        /// <summary>
        /// Usings the current revision definition.
        /// </summary>
        /// <param name="i">The i.</param>
        /// <param name="repo">The repo.</param>
        public void AddSourceItem(ItemWithHash i, RepositoryProvider repo)
        {
            // Only the source side is filled in here; repo is not used. Timestamp is local time.
            var c = new Compare { Name = i.Item.Name, Timestamp = DateTime.Now, SourceHash = i.Hash, ItemId = i.Item.ItemId };
            Add(c);
        }

        /// <summary>
        /// Saves the specified path.
        /// </summary>
        /// <param name="path">The path.</param>
        public void Save(string path)
        {
            XmlDocument xd = new XmlDocument();
            xd.AppendChild(ToXml(xd));
            xd.Save(path);
        }


        /// <summary>
        /// Converts the compare list into Xml
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public XmlNode ToXml(XmlDocument x)
        {
            // Output shape: providers, then one provider element per ProviderId, each holding its
            // Compare elements.
            XmlNode root = Xml.addTextNode(x, "providers", "");
            // Values are copied to an array, so the XML is built from a snapshot.
            Compare[] snapshot = new Compare[Values.Count];
            Values.CopyTo(snapshot, 0);

            foreach (Compare c in snapshot)
            {

                if (c != null)
                {
                    // The "//" path searches the owning document, not only root. Root is not
                    // attached to the document yet, so the lookup relies on how XmlDocument
                    // resolves an absolute path from a detached node.
                    XmlNode provider = root.SelectSingleNode("//provider [@id = '" + c.ItemId.ProviderId.ToString() + "']");
                    if (provider == null)
                    {
                        provider = Xml.addTextNode(x, "provider", "");
                        provider.Attributes.Append(Xml.addAttribute(x, "id", c.ItemId.ProviderId.ToString()));
                        root.AppendChild(provider);
                    }
                    provider.AppendChild(c.ToXml(x));
                }
            }
            return root;
        }

      

        /// <summary>
        /// Froms the XML.
        /// </summary>
        /// <param name="ctx">The CTX.</param>
        /// <param name="xd">The xd.</param>
        /// <returns></returns>
        public static CompareList FromXml(ExecutionContext ctx, XmlDocument xd)
        {
            var cList = new CompareList();
            // Provider grouping is ignored on load; every compare element anywhere in the document
            // is read.
            foreach (XmlNode n in xd.SelectNodes("//compare"))
                cList.Add(Compare.FromXml(ctx, n));

            return cList;
        }

        /// <summary>
        /// Froms the revision alias.
        /// </summary>
        /// <param name="ctx">The CTX.</param>
        /// <param name="alias">The alias.</param>
        /// <returns></returns>
        public static CompareList FromRevisionAlias(ExecutionContext ctx, string alias)
        {
            // Path is revisionsPath/alias/alias.couriercompare. For example, alias "rev1" gives
            // rev1/rev1.couriercompare under the mapped revisions folder.
            var filepath = Context.Current.MapPath(Settings.revisionsPath) + Umbraco.Courier.Core.Helpers.IO.DirSepChar + alias + Umbraco.Courier.Core.Helpers.IO.DirSepChar + alias + ".couriercompare";
            
            if (System.IO.File.Exists(filepath))
            {
                var xd = new XmlDocument();
                xd.Load(filepath);
                return CompareList.FromXml(ctx, xd);
            }
            // A missing file gives null, not an empty list, so callers must check the result.
            return null;
        }

        /// <summary>
        /// Suggesteds the filepath.
        /// </summary>
        /// <param name="alias">The alias.</param>
        /// <returns></returns>
        public static string SuggestedFilepath(string alias)
        {
            // Must build the same path as FromRevisionAlias so that saved files can be found
            // again.
            return Context.Current.MapPath(Settings.revisionsPath) + Umbraco.Courier.Core.Helpers.IO.DirSepChar + alias + Umbraco.Courier.Core.Helpers.IO.DirSepChar + alias + ".couriercompare";
        }

    }
}
