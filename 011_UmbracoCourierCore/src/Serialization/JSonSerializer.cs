using System;
using System.Linq;
using System.Text;
using Umbraco.Courier.Core.Enums;
using System.Web.Script.Serialization;
using Umbraco.Courier.Core.Helpers.Serialization;

namespace Umbraco.Courier.Core.Serialization
{
    /// <summary>
    /// Serializes objects using the <see cref="JavaScriptSerializer"/> and the <see cref="BaseSerializer"/>
    /// </summary>
    internal class JSonSerializer : BaseSerializer
    {
           

        public override T Deserialize<T>(byte[] serializedObject)
        {
            JavaScriptSerializer json = new JavaScriptSerializer();
            // Decoding uses the shared Settings.Encoding, so it must match the encoding that
            // Serialize used.
            string str = Umbraco.Courier.Core.Settings.Encoding.GetString(serializedObject);
            return json.Deserialize<T>(str);
           
        }

        /// <summary>
        /// Never compares the bytes; every client and server pair is reported as Match, whatever
        /// the content.
        /// </summary>
        public override Enums.ItemMatch Match(byte[] client, byte[] server)
        {
           return Enums.ItemMatch.Match;
      
        }

        public override byte[] Serialize(object o, Type t)
        {
            JavaScriptSerializer json = new JavaScriptSerializer();

            //Using this JSON formatter tool because I could not figure out how to make the date format any bettwe from the built in JSON serializer
            string str = JsonFormatter.IndentJSon(json.Serialize(o));
            // Encodes with the same Settings.Encoding that Deserialize reads with.
            return Settings.Encoding.GetBytes(str);
        }
    }
}
