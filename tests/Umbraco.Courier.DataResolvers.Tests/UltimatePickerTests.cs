/*
 * Checks how the data type provider carries legacy ultimate picker prevalues between sites. Picker
 * builds a data type with one prevalue per given string, in the form flag|node|suffix. On the
 * source side, Package replaces a known node id with its node guid, using the id-to-guid pairs in
 * the context store. On the target, Extract flags the item for post-processing, and PostProcess
 * then replaces the guid with the target's local id and saves the data type again.
 */
using System;
using System.Linq;
using Umbraco.Courier.Core;
using Umbraco.Courier.ItemProviders;
using Umbraco.Courier.ItemProviders.Tests;
using Xunit;

namespace Umbraco.Courier.DataResolvers.Tests
{
    public class UltimatePickerTests
    {
        private static DataType Picker(string editorAlias, params string[] prevalues)
        {
            var dt = new DataType { Name = "Picker", UniqueID = Guid.NewGuid(), PropertyEditorAlias = editorAlias };
            // The item id is the data type's unique id under the data type provider, and Package
            // is later called with this id.
            dt.ItemId = new ItemIdentifier(dt.UniqueID.ToString(), ItemProviderIds.dataTypeItemProviderGuid);
            dt.Prevalues.AddRange(prevalues.Select((v, i) => new DataTypePrevalue { Alias = "p" + i, SortOrder = i, Value = v }));
            return dt;
        }

        private static string[] Values(DataType dt) { return dt.Prevalues.Select(p => p.Value).ToArray(); }

        [Fact]
        public void A_legacy_pickers_node_ids_travel_as_guids_and_become_local_ids_after_deployment()
        {
            var node = Guid.NewGuid();
            DataType packed;
            using (var source = TestSite.NewContext(Picker("Umbraco.UltimatePicker", "1|1051|x", "1|999|x", "plain")))
            {
                source.Store().Nodes.Add(Tuple.Create(1051, node));
                var dt = (DataType)source.Store().Items[0];
                packed = (DataType)source.Provider<DataTypeProvider>().Package(dt.ItemId);
                // 1051 is in the store, so it becomes its guid. 999 has no entry and stays as it
                // is. A value without pipes is left untouched.
                Assert.Equal(new[] { "1|" + node + "|x", "1|999|x", "plain" }, Values(packed)); // unknown node id stays
            }
            using (var target = TestSite.NewContext())
            {
                // The same guid maps to 2077 on the target, so post-processing should turn the
                // packed value into 1|2077|x.
                target.Store().Nodes.Add(Tuple.Create(2077, node));
                var provider = target.Provider<DataTypeProvider>();
                var extracted = provider.Extract(packed);
                Assert.True(extracted.PostProcess);

                provider.PostProcess(extracted);
                Assert.Equal(new[] { "1|2077|x", "1|999|x", "plain" }, Values((DataType)extracted));
                // The last saved data type already carries the local ids, which shows that
                // PostProcess saves its changes.
                Assert.Equal(new[] { "1|2077|x", "1|999|x", "plain" }, Values((DataType)target.Store().Persisted.Last()));
            }
        }

        [Fact]
        public void Other_data_types_and_unknown_guids_are_left_as_they_are()
        {
            var node = Guid.NewGuid();
            using (var ctx = TestSite.NewContext(Picker("Umbraco.ContentPicker", "1|1051|x")))
            {
                ctx.Store().Nodes.Add(Tuple.Create(1051, node));
                var provider = ctx.Provider<DataTypeProvider>();
                var other = provider.Package(ctx.Store().Items[0].ItemId);
                Assert.Equal(new[] { "1|1051|x" }, Values((DataType)other));
                // A content picker is not handled, so its id stays numeric and no post-processing
                // is requested.
                Assert.False(provider.Extract(other).PostProcess);

                // a picker whose node is not on the target keeps the guid and is not saved again
                var picker = Picker("umbraco.ultimatepicker", "1|" + Guid.NewGuid() + "|x");
                var before = Values(picker);
                provider.PostProcess(provider.Extract(picker));
                Assert.Equal(before, Values(picker));
                Assert.Equal(2, ctx.Store().Persisted.Count(p => p == picker)); // extract + the provider's own post-process save only
            }
        }
    }
}
