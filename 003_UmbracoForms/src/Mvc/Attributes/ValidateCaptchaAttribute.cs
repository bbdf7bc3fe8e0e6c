/*
 * Checks a posted reCAPTCHA answer before an MVC action runs and hands the result to the action as
 * its CaptchaIsValid parameter. The challenge and response form fields, the configured private key
 * and the client's IP address go to a RecaptchaValidator, and its IsValid flag is stored.
 */
using System.Web.Mvc;
using Umbraco.Forms.Core;
using Umbraco.Forms.Core.Controls.Captcha;

namespace Umbraco.Forms.Mvc.Attributes
{
    public class ValidateCaptchaAttribute : ActionFilterAttribute
    {
        private string CHALLENGE_FIELD_KEY = "recaptcha_challenge_field";
        private string RESPONSE_FIELD_KEY = "recaptcha_response_field";

        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            if (filterContext.HttpContext.Request.Form[CHALLENGE_FIELD_KEY] == null)
            {
                // No answer was posted: only a form with a captcha field reads this, and fails it.
                filterContext.ActionParameters["CaptchaIsValid"] = false;
                return;
            }
            string challenge = filterContext.HttpContext.Request.Form[CHALLENGE_FIELD_KEY];
            // The response field may be missing even when the challenge is present, so the
            // validator can receive a null response.
            string response = filterContext.HttpContext.Request.Form[RESPONSE_FIELD_KEY];

            var validator = new RecaptchaValidator
            {
                PrivateKey = Configuration.GetSetting("RecaptchaPrivateKey"),
                RemoteIP = filterContext.HttpContext.Request.UserHostAddress,
                Challenge = challenge,
                Response = response
            };

            RecaptchaResponse recaptchaResponse = validator.Validate();

            // This replaces any value model binding put under this key, so the action sees the
            // validator's verdict.
            filterContext.ActionParameters["CaptchaIsValid"] = recaptchaResponse.IsValid;

            base.OnActionExecuting(filterContext);
        }
    }
}
