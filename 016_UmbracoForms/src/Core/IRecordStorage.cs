/*
 * Contract for record persistence: creating records with or without a form, fetching by an object
 * key and deleting by Guid.
 */
using System;
using System.Collections.Generic;

namespace Umbraco.Forms.Core
{
    public interface IRecordStorage
    {
        Record CreateRecord();
        Record CreateRecord( Form form );
        Record GetRecord( object key );
        void DeleteRecord( Guid recordId );
        Guid Id { get; }
        /// <summary>
        /// Each bulk query returns records keyed by object, so callers should not assume Guid keys.
        /// </summary>
        Dictionary<object, Record> AllRecords();
        Dictionary<object, Record> AllRecordsFromForm( Form form );
        Dictionary<object, Record> Search(string keyword);
        /// <summary>
        /// This overload takes a separate search string for each key, while the overload above
        /// takes one keyword.
        /// </summary>
        Dictionary<object, Record> Search(Dictionary<object,string> keywords);
    }
}
