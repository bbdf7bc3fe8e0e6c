using Umbraco.Cms.Core.DependencyInjection;
using Umbraco.Licensing.Settings;
using Microsoft.Extensions.DependencyInjection;

namespace Umbraco.Licensing
{
    /// <summary>
    /// Extension methods for <see cref="IUmbracoBuilder"/> for licensing
    /// </summary>
    public static class UmbracoBuilderExtensions
    {

        /// <summary>
        /// Adds the licensing settings
        /// </summary>
        /// <param name="builder"></param>
        /// <returns></returns>
        public static IUmbracoBuilder AddLicensing(this IUmbracoBuilder builder)
        {

            // Binds LicensingSettings to the "Umbraco:Licensing" configuration section for the
            // options system. Returns the builder for chaining.
            builder.Services.Configure<LicensingSettings>(
                builder.Config.GetSection("Umbraco:Licensing"));

            return builder;
        }
    }
}
