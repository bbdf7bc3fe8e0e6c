/*
 * Holds an empty static method: calling Run has no effect, and the Obsolete attribute flags any
 * caller at compile time.
 */
namespace Umbraco.Forms.Web.Installer
{
    using Umbraco.Core;

    [System.Obsolete("This code has been moved into an Umbraco.Forms.Web.Installer.ClientDependencyStartupHandler and doesnt do anything any more")]
    public static class UpdateClientDependancy
    {

        public static void Run()
        {
          
        }

    }
}
