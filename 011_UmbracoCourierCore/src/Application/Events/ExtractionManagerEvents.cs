/*
 * Publishes static before/after event pairs for extraction: the whole extraction run and its
 * post-processing, and per-item extraction, resource extraction and post-processing. Each pair has
 * an internal notify method that chooses an event from its done flag. A caller brackets a stage
 * with two calls, false before and true after, passing the same sender and argument object.
 */
using System;
using Umbraco.Courier.Core.ExtensionMethods;

namespace Umbraco.Courier.Core.Application.Events
{
    public static class ExtractionManagerEvents
    {
        /// <summary>
        /// Generic forwarder to the same Raise extension the notify methods use, so internal code
        /// can fire any handler whose argument type derives from EventArgs.
        /// </summary>
        internal static void InternalRaise<T>(EventHandler<T> handler, object sender, T args)
            where T : System.EventArgs
        {
            handler.Raise(sender, args);
        }

        /// <summary>
        /// These events are static, so every subscriber stays referenced for the life of the
        /// application domain until it unsubscribes.
        /// </summary>
        public static event EventHandler<ExtractionEventArgs> Extracted;
        public static event EventHandler<ExtractionEventArgs> Extracting;
        /// <summary>
        /// A done flag of false raises Extracting and true raises Extracted; for example,
        /// notifyExtract(s, a, false) followed by notifyExtract(s, a, true) brackets one run.
        /// </summary>
        internal static void notifyExtract(object sender, ExtractionEventArgs ie, bool done)
        {
            if (!done)
                Extracting.Raise(sender, ie);
            else
                Extracted.Raise(sender, ie);
        }

        public static event EventHandler<ExtractionEventArgs> PostProcessed;
        public static event EventHandler<ExtractionEventArgs> PostProcessing;
        internal static void notifyPostProcess(object sender, ExtractionEventArgs ie, bool done)
        {
            if (!done)
                PostProcessing.Raise(sender, ie);
            else
                PostProcessed.Raise(sender, ie);
        }

        /// <summary>
        /// Item-level pairs use ItemEventArgs instead of ExtractionEventArgs, so their handlers get
        /// a different argument type from the run-level events above.
        /// </summary>
        public static event EventHandler<ItemEventArgs> ExtractedItem;
        public static event EventHandler<ItemEventArgs> ExtractingItem;
        internal static void notifyExtractItem(object sender, ItemEventArgs ie, bool done)
        {
            if (!done)
                ExtractingItem.Raise(sender, ie);
            else
                ExtractedItem.Raise(sender, ie);
        }

        public static event EventHandler<ItemEventArgs> ExtractedItemResources;
        public static event EventHandler<ItemEventArgs> ExtractingItemResources;
        internal static void notifyExtractItemResources(object sender, ItemEventArgs ie, bool done)
        {
            if (!done)
                ExtractingItemResources.Raise(sender, ie);
            else
                ExtractedItemResources.Raise(sender, ie);
        }

        public static event EventHandler<ItemEventArgs> PostProcessedItem;
        public static event EventHandler<ItemEventArgs> PostProcessingItem;
        internal static void notifyPostProcessItem(object sender, ItemEventArgs ie, bool done)
        {
            if (!done)
                PostProcessingItem.Raise(sender, ie);
            else
                PostProcessedItem.Raise(sender, ie);
        }

    }
}
