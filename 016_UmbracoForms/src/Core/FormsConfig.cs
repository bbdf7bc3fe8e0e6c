/*
 * DisableFormCaching is true only if the stored setting is exactly "True". A value of "true", an
 * empty value or a missing setting all read as false.
 */
namespace Umbraco.Forms.Core {

    public class FormsConfig : IFormsConfig {
        #region Public Properties

        public bool DisableFormCaching => Configuration.GetSetting("DisableFormCaching") == true.ToString();

        #endregion

        #region Constructors

        public FormsConfig() { }

        #endregion
    }
}
