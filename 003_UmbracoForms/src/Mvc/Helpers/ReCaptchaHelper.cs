/*
 * Renders a reCAPTCHA widget for MVC views by setting up the server control with the given theme
 * and the configured keys, then writing its HTML into a string.
 */
using System.Web.Mvc;
using System.IO;
using System.Web.UI;
using Umbraco.Forms.Core.Controls.Captcha;
using Umbraco.Forms.Core;

namespace Umbraco.Forms.Mvc.Helpers
{
    public class ReCaptchaHelper
    {
        public static MvcHtmlString ReCaptcha(string theme)
        {
            using(RecaptchaControl recaptchaControl = new RecaptchaControl())
            {
                recaptchaControl.ID = "ReCaptcha";
                recaptchaControl.Theme = theme;
                recaptchaControl.PublicKey = Core.Configuration.GetSetting("RecaptchaPublicKey");
                recaptchaControl.PrivateKey = Core.Configuration.GetSetting("RecaptchaPrivateKey");

                using (TextWriter tw = new StringWriter())
                using (HtmlTextWriter htmlWriter = new HtmlTextWriter(tw))
                {
                    recaptchaControl.RenderControl(htmlWriter);
                    // Wrapped as MvcHtmlString so Razor outputs the markup without encoding it.
                    return MvcHtmlString.Create(htmlWriter.InnerWriter.ToString());
                }
            }
        }
    }
}
