/*
 * Checks the ordering rules of the dependency graph, using a small Note item type whose
 * dependencies are given as ids. Graph loads the notes and compiles them. Process then repeatedly
 * takes the ready set, records each id and marks it processed until the graph reports completion.
 * The returned list is therefore the processing order, and a deadlock shows up as an empty round.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Courier.Core.Enums;
using Umbraco.Courier.Core.ProviderModel;
using Xunit;

namespace Umbraco.Courier.Core.Tests
{
    public class Note : Item
    {
        public Note() { }
        /// <summary>
        /// Each dependency id is paired with the note's own provider id, so the graph can match it
        /// against the other loaded notes.
        /// </summary>
        public Note(string id, params string[] dependsOn) : base(new ItemIdentifier(id, ProviderId))
        {
            Name = id;
            foreach (var d in dependsOn)
                Dependencies.Add(new ItemIdentifier(d, ProviderId));
        }
        public static readonly Guid ProviderId = new Guid("{A1C2B3D4-0000-4000-8000-0000000000AA}");
    }

    public class DependencyGraphTests
    {
        public DependencyGraphTests() { TestSite.Init(); }

        /// <summary>Runs the graph the way the extraction does; returns the processing order.</summary>
        private static List<string> Process(DependencyGraph graph)
        {
            var order = new List<string>();
            while (!graph.Completed())
            {
                var ready = graph.ItemsReadyForProcessing();
                // Without this check an empty ready set would loop forever, because nothing would
                // be marked processed and Completed would stay false.
                Assert.NotEmpty(ready); // an empty round is "the queue cannot be completed"
                foreach (var node in ready)
                {
                    order.Add(node.ItemId.Id);
                    graph.MarkAsProcessed(node.ItemId);
                }
            }
            return order;
        }

        private static DependencyGraph Graph(params Note[] notes)
        {
            var graph = new DependencyGraph(null, ItemProviderCollection.Instance, false);
            foreach (var n in notes) graph.Load(n);
            graph.Compile();
            return graph;
        }

        [Fact]
        public void Dependencies_come_first_and_cycles_are_broken_once()
        {
            // chain: page -> template -> stylesheet
            Assert.Equal(new[] { "css", "tpl", "page" }, Process(Graph(new Note("page", "tpl"), new Note("tpl", "css"), new Note("css"))));
            // ids match whatever their letter case
            Assert.Equal(new[] { "tpl", "page" }, Process(Graph(new Note("page", "TPL"), new Note("tpl"))));
            // A <-> B, B -> D: D, then B, then A
            Assert.Equal(new[] { "D", "B", "A" }, Process(Graph(new Note("A", "B"), new Note("B", "A", "D"), new Note("D"))));
            // three-cycle, a self-dependency, a dependency outside the revision and a child are no deadlock
            var cycle = Graph(new Note("x", "y", "x", "missing"), new Note("y", "z"), new Note("z", "x"));
            // Only the count is checked. The x, y, z cycle can be broken at any point, but each
            // note must come out exactly once, and the self-dependency and the unknown "missing"
            // id must not block it.
            Assert.Equal(3, Process(cycle).Count);
            var withChild = new Note("p"); withChild.Dependencies.Add(new Dependency("c", Note.ProviderId) { IsChild = true });
            // p lists c as a child, and c depends on p. The child link does not hold p back, so p
            // comes first and c follows.
            Assert.Equal(new[] { "p", "c" }, Process(Graph(withChild, new Note("c", "p"))));
        }

        [Fact]
        public void Skipped_nodes_count_as_done_and_the_xml_form_round_trips()
        {
            var graph = Graph(new Note("page", "tpl"), new Note("tpl"));
            graph.Skip(new ItemIdentifier("tpl", Note.ProviderId));
            graph.Skip(new ItemIdentifier("absent", Note.ProviderId)); // ignored
            // The skipped tpl counts as done, so page is ready in the first round and tpl itself
            // is never returned. Skipping an id that was never loaded changes nothing.
            Assert.Equal(new[] { "page" }, graph.ItemsReadyForProcessing().Select(n => n.ItemId.Id));

            var copy = new DependencyGraph(null, ItemProviderCollection.Instance, false);
            // Compiling from the XML of the partly skipped graph rebuilds its state, skip
            // included, so the copy's XML matches and only page remains to process.
            copy.Compile(graph.ToXml(), null);
            Assert.Equal(graph.ToXml().OuterXml, copy.ToXml().OuterXml);
            Assert.Equal(new[] { "page" }, Process(copy));
            Assert.Contains("page", graph.ToMindmap().OuterXml);
        }
    }
}
