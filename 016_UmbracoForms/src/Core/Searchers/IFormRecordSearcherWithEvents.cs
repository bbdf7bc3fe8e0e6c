/*
 * Extends record searching with an event raised while entry search results are fetched.
 */
using System;
using Umbraco.Forms.Core.Persistence.Dtos;

namespace Umbraco.Forms.Core.Searchers
{
    public interface IFormRecordSearcherWithEvents : IFormRecordSearcher
    {
        event EventHandler<EntrySearchResultEventArgs> EntrySearchResultFetching;
    }
}
