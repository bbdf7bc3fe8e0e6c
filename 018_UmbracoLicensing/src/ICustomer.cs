namespace Umbraco.Licensing
{
    /// <summary>
    /// Read-only customer details offered when a license is generated; all values are strings.
    /// </summary>
    public interface ICustomer
    {
        //Fields can be added here to retrieve them from the customer details when a license is generated
        string LastName { get; }
        string FirstName { get; }
        string Salutation { get; }
        /// <summary>
        /// Email and the other fields may be empty for a customer; callers should handle that.
        /// </summary>
        string Email { get; }
        string Company { get; }
        string Street { get; }
        string City { get; }
        string State { get; }
        string ZIP { get; }
        string Country { get; }
        string Fax { get; }
        string Phone { get; }
        string Comments { get; }
    }
}
