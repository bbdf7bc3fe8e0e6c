/*
 * Event argument that carries one EntrySearchResult, and its public setter lets a handler assign a
 * different result.
 */
using System;

namespace Umbraco.Forms.Web.Models.Backoffice
{
    public class EntrySearchResultEventArgs : EventArgs
    {
        public EntrySearchResultEventArgs(EntrySearchResult entrySearchResult)
        {
            EntrySearchResult = entrySearchResult;
        }
        public EntrySearchResult EntrySearchResult { get; set; }
    }
}
