/*
 * Keeps MVC temp data in one cookie: each entry is binary-serialized, protected with the machine
 * key under a fixed purpose, and Base64-encoded as one named value of the cookie. LoadTempData
 * undoes these steps for each named value in the request cookie. SaveTempData writes the entries
 * into the response cookie, reusing one already added to the response.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Web.Mvc;
using System.Web.Security;

namespace Umbraco.Forms.Web
{
    public class CookieTempDataProvider : ITempDataProvider
    {
        const string TempDataCookie = "TempData";
        /// <summary>
        /// Protect and Unprotect must be given the same purpose, so changing this string makes
        /// cookies that already exist unreadable.
        /// </summary>
        const string TempDataPurpose = "TempDataCookie";

        public IDictionary<string, object> LoadTempData(ControllerContext controllerContext)
        {
            var request = controllerContext.RequestContext.HttpContext.Request;
            var cookie = request.Cookies[TempDataCookie];

            var values = new Dictionary<string, object>();

            if (cookie != null)
            {
                for (int i = 0; i < cookie.Values.Count; i++)
                {
                    var key = cookie.Values.GetKey(i);
                    if (!string.IsNullOrEmpty(key))
                    {
                        var value = cookie.Values.Get(i);

                        byte[] data;
                        try
                        {
                            // A value that was altered, or was protected under another key or
                            // purpose, throws CryptographicException and is skipped, so the rest
                            // of the cookie still loads.
                            data = MachineKey.Unprotect(Convert.FromBase64String(value), TempDataPurpose);
                        }
                        catch (CryptographicException)
                        {
                            continue;
                        }

                        if (data == null)
                            continue;

                        using (MemoryStream ms = new MemoryStream(data))
                        {
                            var formatter = new BinaryFormatter();
                            object o = formatter.Deserialize(ms);
                            values.Add(key, o);
                        }
                    }
                }
            }

            return values;
        }

        public void SaveTempData(ControllerContext controllerContext, IDictionary<string, object> values)
        {
            var response = controllerContext.RequestContext.HttpContext.Response;
            // Reusing a cookie already in the response lets several saves in one request fill the
            // same cookie.
            var cookie = response.Cookies.Get(TempDataCookie);
            if (cookie == null)
            {
                cookie = new System.Web.HttpCookie(TempDataCookie);
                response.Cookies.Add(cookie);
            }

            foreach (var item in values)
            {
                var formatter = new BinaryFormatter();
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    formatter.Serialize(memoryStream, item.Value);
                    byte[] data = memoryStream.GetBuffer();
                    var encodedData = Convert.ToBase64String(MachineKey.Protect(data, TempDataPurpose));
                    // Keys already present are overwritten with Set and new keys are added. Keys
                    // in the cookie but absent from values stay in place.
                    string currentValue = cookie.Values.Get(item.Key);
                    if (currentValue != null)
                        cookie.Values.Set(item.Key, encodedData);
                    else
                        cookie.Values.Add(item.Key, encodedData);
                }
            }
        }
    }
}
