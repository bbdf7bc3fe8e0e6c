/*
 * Holds the views root: the core configuration path plus "/Views".
 */
namespace Umbraco.Forms.Mvc
{
    public class Config
    {
        public Config()
        {
        }
        public static string ViewsPath = Umbraco.Forms.Core.Configuration.Path + @"/Views";
    }
}
