/*
 * Contract for keeping Examine indexes in step with form records. It covers registering index
 * names, checking registration, populating indexes in bulk, and adding, updating or removing
 * single records.
 */
using Examine;
using Umbraco.Forms.Core.Persistence.Dtos;

namespace Umbraco.Forms.Core.Data.RecordIndex
{
    public interface IFormsIndexPopulator
    {
        bool IsRegistered(IIndex index);
        void RegisterIndex(string indexName);
        void Populate(params IIndex[] indexes);
        void RemoveFromIndex(Record record);
        void AddOrUpdateInIndex(Record record);
    }
}
