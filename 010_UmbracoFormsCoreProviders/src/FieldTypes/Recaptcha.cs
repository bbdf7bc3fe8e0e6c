/*
 * Captcha field type. CreateEditor builds the challenge control from the key settings,
 * ProcessValue keeps no value, and Validate sends the posted challenge and answer, with the client
 * IP, to the validator.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI.WebControls;
using Umbraco.Forms.Core.Controls.Captcha;

namespace Umbraco.Forms.Core.Providers.FieldTypes
{
    /// <summary>A captcha (003 Mvc FormRenderController names it by Guid): the challenge control and its check.</summary>
    public class Recaptcha : FieldType
    {
        public Recaptcha()
        {
            Id = new Guid("4A2E8E12-9613-4720-9BCD-F9871262D6AC");
            Name = "Recaptcha";
            Description = "Renders a recaptcha field";
            DataType = FieldDataType.String;
            // The control itself shows the challenge, so no field label is drawn.
            HideLabel = true;
        }

        protected override WebControl CreateEditor()
        {
            // Without an associated field, a new Guid still gives the control a unique ID.
            return new RecaptchaControl
            {
                ID = AssociatedField != null ? AssociatedField.Id.ToString() : Guid.NewGuid().ToString(),
                PublicKey = Configuration.GetSetting("RecaptchaPublicKey"),
                PrivateKey = Configuration.GetSetting("RecaptchaPrivateKey")
            };
        }

        public override string RenderPreview() { return "<div class=\"recaptcha\">Recaptcha</div>"; }

        /// <summary>
        /// The captcha answer is never stored: Values is reset to an empty list, and that list is
        /// returned.
        /// </summary>
        public override List<object> ProcessValue(HttpContextBase context) { return Values = new List<object>(); }

        /// <summary>The posted challenge and answer checked with the captcha service.</summary>
        public override List<Exception> Validate(HttpContextBase context)
        {
            var errors = new List<Exception>();
            // Challenge and answer are read under fixed request names. The private key read here
            // comes from the same setting the control was given.
            var response = new RecaptchaValidator
            {
                PrivateKey = Configuration.GetSetting("RecaptchaPrivateKey"),
                RemoteIP = context.Request.UserHostAddress,
                Challenge = context.Request["recaptcha_challenge_field"],
                Response = context.Request["recaptcha_response_field"]
            }.Validate();
            // Any rejection by the service becomes one error with the same message, whatever the
            // reason.
            if (!response.IsValid) errors.Add(new Exception("The captcha answer is not valid"));
            return errors;
        }
    }
}
