/*
 * Lists three product kinds; with no explicit values, they number 0, 1 and 2 in declaration order.
 */
namespace Umbraco.Licensing
{
    public enum LicensedProduct
    {
        UmbracoForms,
        UmbracoDeploy,
        UmbracoCourier
    }
}
