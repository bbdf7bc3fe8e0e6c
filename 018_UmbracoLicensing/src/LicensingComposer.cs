/*
 * Registers the licensing settings during Umbraco composition by calling AddLicensing on the
 * builder.
 */
using Umbraco.Cms.Core.Composing;
using Umbraco.Cms.Core.DependencyInjection;

namespace Umbraco.Licensing
{
    public class LicensingComposer : IComposer
    {
        public void Compose(IUmbracoBuilder builder)
        {
            builder.AddLicensing();
        }
    }
}
