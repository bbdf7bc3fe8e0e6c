/*
 * Gives Examine the Lucene index for form records, or no index when record indexing is disabled by
 * configuration.
 */
using System.Collections.Generic;
using System.Linq;

namespace Umbraco.Forms.Core.Data.RecordIndex
{
    using global::Examine;
    using global::Examine.LuceneEngine.Providers;
    using Lucene.Net.Analysis.Standard;
    using global::Umbraco.Examine;
    using Lucene.Net.Util;

    internal class FormsIndexCreator : LuceneIndexCreator, IFormsIndexCreator
    {
        private readonly bool _disableRecordIndexing;

        /// <summary>
        /// Read once and cached; the check trims and ignores case, so " TRUE " disables indexing
        /// and any other value enables it.
        /// </summary>
        public FormsIndexCreator(IFacadeConfiguration facadeConfiguration) => _disableRecordIndexing = facadeConfiguration.GetSetting("DisableRecordIndexing").ToLowerInvariant().Trim() == "true";

        public override IEnumerable<IIndex> Create()
        {
            if (_disableRecordIndexing)
            {
                // An empty sequence means no records index is created at all.
                return Enumerable.Empty<IIndex>();
            }

            return new[] { CreateRecordIndex() };
        }

        private IIndex CreateRecordIndex()
        {
            // Field definitions start empty, and StandardAnalyzer uses Lucene 3.0 tokenizing
            // rules.
            var result = new LuceneIndex(
                "UmbracoFormsRecordsIndex",
                CreateFileSystemLuceneDirectory("UmbracoFormsRecords"),
                new FieldDefinitionCollection(),
                new StandardAnalyzer(Version.LUCENE_30));

            return result;
        }
    }
}
