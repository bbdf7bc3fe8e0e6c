/*
 * Declares a public class with no members, fields or behavior.
 */
using Umbraco.Courier.Core;

using Umbraco.Courier.RepositoryProviders.Webservices;

 

namespace Umbraco.Courier.RepositoryProviders.Webservices
{


    public class WebserviceBase
    {
       
    }
}
