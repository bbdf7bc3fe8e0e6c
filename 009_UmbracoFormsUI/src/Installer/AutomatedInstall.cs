using System.Web;
using Umbraco.Forms.Core.ApplicationSettings;

namespace Umbraco.Forms.UI.Installer
{
    public class AutomatedInstall : umbraco.BusinessLogic.ApplicationBase
    {
    }
}
