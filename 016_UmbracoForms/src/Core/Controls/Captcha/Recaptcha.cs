/*
 * Checks a captcha answer against the captcha service's challenge/response verify endpoint and
 * renders the script tags that show the challenge. The validator returns early when the key or the
 * answer is missing. Otherwise it posts a form-encoded body and reads the first two lines of the
 * reply: the first is "true" or not, and the second is an error code. Network failures become a
 * not-valid result instead of an exception.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Umbraco.Forms.Core.Controls.Captcha
{
    public class RecaptchaResponse
    {
        public RecaptchaResponse(bool isValid, string errorCode) { IsValid = isValid; ErrorCode = errorCode; }
        public bool IsValid { get; private set; }
        public string ErrorCode { get; private set; }
    }

    /// <summary>Posts the challenge and answer to the captcha service's verify address.</summary>
    public class RecaptchaValidator
    {
        public const string VerifyUrl = "https://www.google.com/recaptcha/api/verify";

        public string PrivateKey { get; set; }
        public string RemoteIP { get; set; }
        public string Challenge { get; set; }
        public string Response { get; set; }

        public RecaptchaResponse Validate()
        {
            if (string.IsNullOrEmpty(PrivateKey)) return new RecaptchaResponse(false, "invalid-site-private-key");
            // An empty challenge or answer is reported as a wrong answer without sending any
            // request.
            if (string.IsNullOrEmpty(Challenge) || string.IsNullOrEmpty(Response)) return new RecaptchaResponse(false, "incorrect-captcha-sol");
            try
            {
                var body = Encoding.ASCII.GetBytes("privatekey=" + HttpUtility.UrlEncode(PrivateKey) + "&remoteip=" + HttpUtility.UrlEncode(RemoteIP) +
                    "&challenge=" + HttpUtility.UrlEncode(Challenge) + "&response=" + HttpUtility.UrlEncode(Response));
                var request = (HttpWebRequest)WebRequest.Create(VerifyUrl);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                // Timeout is in milliseconds, so the call waits at most 30 seconds.
                request.Timeout = 30000;
                using (var stream = request.GetRequestStream()) stream.Write(body, 0, body.Length);
                using (var reader = new StreamReader(request.GetResponse().GetResponseStream()))
                {
                    var lines = reader.ReadToEnd().Split('\n');
                    // A reply of "false\nincorrect-captcha-sol" gives IsValid false with that
                    // code; a one-line reply gives an empty code.
                    return new RecaptchaResponse(lines[0].Trim() == "true", lines.Length > 1 ? lines[1].Trim() : "");
                }
            }
            catch (WebException)
            {
                return new RecaptchaResponse(false, "recaptcha-not-reachable");
            }
        }
    }

    /// <summary>Emits the captcha challenge script for the public key.</summary>
    public class RecaptchaControl : WebControl
    {
        public string Theme { get; set; } = "red";
        public string PublicKey { get; set; }
        public string PrivateKey { get; set; }

        public override void RenderControl(HtmlTextWriter writer)
        {
            // The braces are doubled because Write with arguments is a format call, and the theme
            // is JavaScript-escaped because it sits in a quoted string literal.
            writer.Write("<script type=\"text/javascript\">var RecaptchaOptions = {{ theme : '{0}' }};</script>", HttpUtility.JavaScriptStringEncode(Theme));
            writer.Write("<script type=\"text/javascript\" src=\"https://www.google.com/recaptcha/api/challenge?k={0}\"></script>", HttpUtility.UrlEncode(PublicKey ?? ""));
        }
    }
}
