/*
 * One-method contract that receives a CustomGeneratorData plus a customer and a sale, returning
 * nothing.
 */
namespace Umbraco.Licensing
{
    public interface ICustomGenerator
    {
        void GetLicenseKeyData(CustomGeneratorData data, ICustomer customer, ISale sale);
    }
}
