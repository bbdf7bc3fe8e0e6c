/*
 * An empty ApplicationBase subclass that adds no members of its own.
 */
using System.Web;

namespace Umbraco.Forms.UI.Installer
{
    public class AutomatedInstall : umbraco.BusinessLogic.ApplicationBase
    {
    }
}
