/*
 * Event arguments that carry a single EntrySearchResult, which handlers can read or replace.
 */
using System;

namespace Umbraco.Forms.Core.Searchers
{
    public class EntrySearchResultEventArgs : System.EventArgs
    {
        public EntrySearchResultEventArgs(EntrySearchResult entrySearchResult) => this.EntrySearchResult = entrySearchResult;

        public EntrySearchResult EntrySearchResult { get; set; }
    }
}
