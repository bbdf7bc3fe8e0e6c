/*
 * Contract for the configured database: a PetaPoco Database, its engine kind and its connection
 * string.
 */
using Umbraco.Forms.Core.Enums;
using Umbraco.Forms.Data.PetaPoco;

namespace Umbraco.Forms.Core
{
    public interface IDatabaseProviderType
    {
        Database Database { get; }
        DatabaseEngine DatabaseEngine { get; }
        string ConnectionString { get; }
    }
}
