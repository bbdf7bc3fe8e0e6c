/*
 * Applies an XSLT file from the media file system to an XML node and returns the output as a
 * string. The node is passed to the stylesheet as the "records" parameter, along with any settings
 * from the caller.
 */
using System.Collections.Generic;
using Umbraco.Core;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using Umbraco.Core.IO;

namespace Umbraco.Forms.Data
{
    public class XsltHelper
    {
        public static string TransformXML(XmlNode xml, string xsltFile, Dictionary<string,object> settings)
        {
            using (var stream = FileSystemProviderManager.Current.GetFileSystemProvider<MediaFileSystem>().OpenFile(xsltFile))
            {
               

                using (XmlTextReader reader = new XmlTextReader(stream))
                {
                    reader.DtdProcessing = DtdProcessing.Ignore;
                    XslCompiledTransform template = new XslCompiledTransform(true);
       
                    //trust settings
                    XsltSettings xsltSettings = new XsltSettings()
                    {
                        EnableScript = false
                    };
                    // Script blocks are off, and the null resolver means external imports are not
                    // resolved.
                    template.Load(reader, xsltSettings, null);

                    Dictionary<string, object> extraParams = new Dictionary<string, object>();
                    // Selecting "." gives an iterator over just the given node.
                    extraParams.Add("records", xml.CreateNavigator().Select("."));
                    if (settings != null)
                    {
                        foreach (string str in settings.Keys)
                        {
                            // Add throws ArgumentException on a duplicate key, so a setting named
                            // "records" fails the call.
                            extraParams.Add(str, settings[str]);
                        }
                    }
                    return umbraco.macro.GetXsltTransformResult(new XmlDocument(), template, extraParams);
                }
            }
  
        }
    }
}
