/*
 * Checks a posted reCAPTCHA answer before an MVC action runs and hands the outcome to the action
 * as its CaptchaIsValid parameter, validating the challenge and response fields with the
 * configured private key and the client's address.
 */
using System.Web.Mvc;
using Umbraco.Forms.Core.Controls.Captcha;

namespace Umbraco.Forms.Mvc.Attributes
{
    public class ValidateCaptchaAttribute : ActionFilterAttribute
    {
        private string CHALLENGE_FIELD_KEY = "recaptcha_challenge_field";
        private string RESPONSE_FIELD_KEY = "recaptcha_response_field";

        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            // Only the challenge field is tested here, so a post missing just the response field
            // still reaches the validator with a null response.
            if(filterContext.HttpContext.Request.Form[CHALLENGE_FIELD_KEY]==null)
            {
                //No answer posted: only a form with a captcha field reads this, and fails it
                filterContext.ActionParameters["CaptchaIsValid"] = false;
                return;
            }


            string challange = filterContext.HttpContext.Request.Form[CHALLENGE_FIELD_KEY];
            string response = filterContext.HttpContext.Request.Form[RESPONSE_FIELD_KEY];

            var recaptchaValidator = new RecaptchaValidator
            {
                PrivateKey = Umbraco.Forms.Core.Configuration.GetSetting("RecaptchaPrivateKey"),
                RemoteIP = filterContext.HttpContext.Request.UserHostAddress,
                Challenge = challange,
                Response = response
            };

            RecaptchaResponse recaptchaResponse = recaptchaValidator.Validate();

            // Replaces whatever model binding put in CaptchaIsValid, so the action sees the
            // validator's verdict.
            filterContext.ActionParameters["CaptchaIsValid"] = recaptchaResponse.IsValid;
            
            base.OnActionExecuting(filterContext);
        }
    }
}
