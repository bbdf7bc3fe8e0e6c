/*
 * Holds eight static events in four before/after pairs: two pairs carry ExtractionEventArgs and
 * two carry ItemEventArgs. Subscribers attach through custom add and remove accessors. These
 * replace the backing delegate field with a compare-and-swap loop instead of a lock, so concurrent
 * subscribe and unsubscribe calls never overwrite each other's changes. Internal Notify methods
 * pick the "-ing" or "-ed" event of a pair from a done flag and pass that field's current delegate
 * to the Raise extension from Common.Extensions. All fields are static, so handlers stay attached
 * until they are removed.
 */
using System;
using Umbraco.Courier.Core.Common.Extensions;

namespace Umbraco.Courier.Core.Notifier
{
    public static class ExtractionManagerEvents
    {
        /// <summary>
        /// A generic pass-through that lets internal callers raise any EventHandler&lt;T&gt;
        /// through the same Raise extension the Notify methods use.
        /// </summary>
        internal static void InternalRaise<T>(EventHandler<T> handler, object sender, T args) where T : EventArgs
        {
            handler.Raise(sender, args);
        }
      
        #region Package events
       
        /// <summary>
        /// The backing delegate for Extracted. It is null while there are no subscribers, and it is
        /// only ever replaced whole, never changed in place.
        /// </summary>
        static EventHandler<ExtractionEventArgs> _extracted;
        public static event EventHandler<ExtractionEventArgs> Extracted
        {
            // Delegates are immutable, so subscribing means building a new combined delegate and
            // swapping it into the field. The loop retries until no other thread has changed the
            // field in between.
            add
            {
                EventHandler<ExtractionEventArgs> handler2;
                // This snapshot is the value the swap below expects to find. On a retry, it is
                // refreshed from what CompareExchange returned.
                EventHandler<ExtractionEventArgs> extracted = _extracted;
                do
                {
                    handler2 = extracted;
                    // Delegate.Combine returns a new invocation list with value appended. If
                    // handler2 is null, it simply returns value.
                    EventHandler<ExtractionEventArgs> handler3 = (EventHandler<ExtractionEventArgs>)Delegate.Combine(handler2, value);
                    // CompareExchange stores handler3 only if _extracted still equals handler2,
                    // and it returns whatever it found. A different result means another thread
                    // subscribed or unsubscribed first, so the loop rebuilds from that newer
                    // delegate.
                    extracted = System.Threading.Interlocked.CompareExchange(ref _extracted, handler3, handler2);
                } while (extracted != handler2);
            }
            // The same compare-and-swap loop as add, but it builds the new delegate with
            // Delegate.Remove.
            remove
            {
                EventHandler<ExtractionEventArgs> handler2;
                EventHandler<ExtractionEventArgs> extracted = _extracted;
                do
                {
                    handler2 = extracted;
                    // Delegate.Remove drops the last occurrence of value from the list. It returns
                    // the list unchanged if value isn't in it, and null if the list becomes empty.
                    EventHandler<ExtractionEventArgs> handler3 = (EventHandler<ExtractionEventArgs>)Delegate.Remove(handler2, value);
                    extracted = System.Threading.Interlocked.CompareExchange(ref _extracted, handler3, handler2);
                } while (extracted != handler2);
            }
        }

        /// <summary>
        /// The backing delegate for Extracting, raised by NotifyExtract when done is false.
        /// </summary>
        static EventHandler<ExtractionEventArgs> _extracting;
        public static event EventHandler<ExtractionEventArgs> Extracting
        {
            // The same lock-free subscribe loop as Extracted, applied to _extracting.
            add
            {
                EventHandler<ExtractionEventArgs> handler2;
                EventHandler<ExtractionEventArgs> extracting = _extracting;
                do
                {
                    handler2 = extracting;
                    EventHandler<ExtractionEventArgs> handler3 = (EventHandler<ExtractionEventArgs>)Delegate.Combine(handler2, value);
                    extracting = System.Threading.Interlocked.CompareExchange(ref _extracting, handler3, handler2);
                } while (extracting != handler2);
            }
            remove
            {
                EventHandler<ExtractionEventArgs> handler2;
                EventHandler<ExtractionEventArgs> extracting = _extracting;
                do
                {
                    handler2 = extracting;
                    EventHandler<ExtractionEventArgs> handler3 = (EventHandler<ExtractionEventArgs>)Delegate.Remove(handler2, value);
                    extracting = System.Threading.Interlocked.CompareExchange(ref _extracting, handler3, handler2);
                } while (extracting != handler2);
            }
        }

        /// <summary>
        /// With done false this raises Extracting, and with done true it raises Extracted, both
        /// with the same sender and args. The field is read once, so a subscriber added or removed
        /// during the call changes only later raises.
        /// </summary>
        internal static void NotifyExtract(object sender, ExtractionEventArgs ie, bool done)
        {
            if (!done)
                _extracting.Raise(sender, ie);
            else
                _extracted.Raise(sender, ie);
        }

        /// <summary>
        /// The backing delegate for PostProcessed, the "after" half of the post-processing pair.
        /// </summary>
        static EventHandler<ExtractionEventArgs> _postProcessed;
        public static event EventHandler<ExtractionEventArgs> PostProcessed
        {
            // The same compare-and-swap subscribe loop, applied to _postProcessed.
            add
            {
                EventHandler<ExtractionEventArgs> handler2;
                EventHandler<ExtractionEventArgs> postProcessed = _postProcessed;
                do
                {
                    handler2 = postProcessed;
                    EventHandler<ExtractionEventArgs> handler3 = (EventHandler<ExtractionEventArgs>)Delegate.Combine(handler2, value);
                    postProcessed = System.Threading.Interlocked.CompareExchange(ref _postProcessed, handler3, handler2);
                } while (postProcessed != handler2);
            }
            remove
            {
                EventHandler<ExtractionEventArgs> handler2;
                EventHandler<ExtractionEventArgs> postProcessed = _postProcessed;
                do
                {
                    handler2 = postProcessed;
                    EventHandler<ExtractionEventArgs> handler3 = (EventHandler<ExtractionEventArgs>)Delegate.Remove(handler2, value);
                    postProcessed = System.Threading.Interlocked.CompareExchange(ref _postProcessed, handler3, handler2);
                } while (postProcessed != handler2);
            }
        }

        /// <summary>
        /// The backing delegate for PostProcessing, raised by NotifyPostProcess when done is false.
        /// </summary>
        static EventHandler<ExtractionEventArgs> _postProcessing;
        public static event EventHandler<ExtractionEventArgs> PostProcessing
        {
            add
            {
                EventHandler<ExtractionEventArgs> handler2;
                EventHandler<ExtractionEventArgs> postProcessing = _postProcessing;
                do
                {
                    handler2 = postProcessing;
                    EventHandler<ExtractionEventArgs> handler3 = (EventHandler<ExtractionEventArgs>)Delegate.Combine(handler2, value);
                    postProcessing =  System.Threading.Interlocked.CompareExchange(ref _postProcessing, handler3, handler2);
                } while (postProcessing != handler2);

            }
            // Unsubscribing retries just like subscribing, so a concurrent add on another thread
            // is kept.
            remove
            {
                EventHandler<ExtractionEventArgs> handler2;
                EventHandler<ExtractionEventArgs> postProcessing = _postProcessing;
                do
                {
                    handler2 = postProcessing;
                    EventHandler<ExtractionEventArgs> handler3 = (EventHandler<ExtractionEventArgs>)Delegate.Remove(handler2, value);
                    postProcessing = System.Threading.Interlocked.CompareExchange(ref _postProcessing, handler3, handler2);
                } while (postProcessing != handler2);
            }
        }

        /// <summary>
        /// This pairs PostProcessing (done false) with PostProcessed (done true), and shares the
        /// ExtractionEventArgs type with NotifyExtract.
        /// </summary>
        internal static void NotifyPostProcess(object sender, ExtractionEventArgs ie, bool done)
        {
            if (!done)
                _postProcessing.Raise(sender, ie);
            else
                _postProcessed.Raise(sender, ie);
        }
        #endregion

        #region Item events

        /// <summary>
        /// The backing delegate for ExtractedItem. This and the item events below carry
        /// ItemEventArgs instead of ExtractionEventArgs.
        /// </summary>
        static EventHandler<ItemEventArgs> _extractedItem;
        public static event EventHandler<ItemEventArgs> ExtractedItem
        {
            // The same lock-free combine-and-swap pattern used for every event in this class.
            add
            {
                EventHandler<ItemEventArgs> handler2;
                EventHandler<ItemEventArgs> extractedItem = _extractedItem;
                do
                {
                    handler2 = extractedItem;
                    EventHandler<ItemEventArgs> handler3 = (EventHandler<ItemEventArgs>)Delegate.Combine(handler2, value);
                    extractedItem = System.Threading.Interlocked.CompareExchange(ref _extractedItem, handler3, handler2);
                } while (extractedItem != handler2);
            }
            remove
            {
                EventHandler<ItemEventArgs> handler2;
                EventHandler<ItemEventArgs> extractedItem = _extractedItem;
                do
                {
                    handler2 = extractedItem;
                    EventHandler<ItemEventArgs> handler3 = (EventHandler<ItemEventArgs>)Delegate.Remove(handler2, value);
                    extractedItem =System.Threading.Interlocked.CompareExchange(ref _extractedItem, handler3 , handler2);
                } while (extractedItem != handler2);
            }
        }

        /// <summary>
        /// The backing delegate for ExtractingItem, the "before" half of the item extraction pair.
        /// </summary>
        static EventHandler<ItemEventArgs> _extractingItem;
        public static event EventHandler<ItemEventArgs> ExtractingItem
        {
            add
            {
                EventHandler<ItemEventArgs> handler2;
                EventHandler<ItemEventArgs> extractingItem = _extractingItem;
                do
                {
                    handler2 = extractingItem;
                    EventHandler<ItemEventArgs> handler3 = (EventHandler<ItemEventArgs>)Delegate.Combine(handler2, value);
                    extractingItem = System.Threading.Interlocked.CompareExchange(ref _extractingItem, handler3, handler2);
                } while (extractingItem != handler2);
            }
            remove
            {
                EventHandler<ItemEventArgs> handler2;
                EventHandler<ItemEventArgs> extractingItem = _extractingItem;
                do
                {
                    handler2 = extractingItem;
                    EventHandler<ItemEventArgs> handler3 = (EventHandler<ItemEventArgs>)Delegate.Remove(handler2, value);
                    extractingItem = System.Threading.Interlocked.CompareExchange(ref _extractingItem, handler3, handler2);
                } while (extractingItem != handler2);
            }
        }

        /// <summary>
        /// This raises ExtractingItem before an item step (done false) and ExtractedItem after it
        /// (done true).
        /// </summary>
        internal static void NotifyExtractItem(object sender, ItemEventArgs ie, bool done)
        {
            if (!done)
                _extractingItem.Raise(sender, ie);
            else
                _extractedItem.Raise(sender, ie);
        }

        /// <summary>
        /// The backing delegate for ExtractedItemResources, raised by NotifyExtractItemResources
        /// when done is true.
        /// </summary>
        static EventHandler<ItemEventArgs> _extractedItemResources;
        public static event EventHandler<ItemEventArgs> ExtractedItemResources
        {
            add
            {
                EventHandler<ItemEventArgs> handler2;
                EventHandler<ItemEventArgs> extractedItemResources = _extractedItemResources;
                do
                {
                    handler2 = extractedItemResources;
                    EventHandler<ItemEventArgs> handler3 = (EventHandler<ItemEventArgs>)Delegate.Combine(handler2, value);
                    extractedItemResources =System.Threading.Interlocked.CompareExchange(ref _extractedItemResources, handler3, handler2);
                } while (extractedItemResources != handler2);
            }
            remove
            {
                EventHandler<ItemEventArgs> handler2;
                EventHandler<ItemEventArgs> extractedItemResources = _extractedItemResources;
                do
                {
                    handler2 = extractedItemResources;
                    EventHandler<ItemEventArgs> handler3 = (EventHandler<ItemEventArgs>)Delegate.Remove(handler2, value);
                    extractedItemResources = System.Threading.Interlocked.CompareExchange(ref _extractedItemResources, handler3, handler2);
                } while (extractedItemResources != handler2);
            }
        }

        /// <summary>
        /// The backing delegate for ExtractingItemResources, raised when done is false.
        /// </summary>
        static EventHandler<ItemEventArgs> _extractingItemResources;
        public static event EventHandler<ItemEventArgs> ExtractingItemResources
        {
            add
            {
                EventHandler<ItemEventArgs> handler2;
                EventHandler<ItemEventArgs> extractingItemResources = _extractingItemResources;
                do
                {
                    handler2 = extractingItemResources;
                    EventHandler<ItemEventArgs> handler3 = (EventHandler<ItemEventArgs>)Delegate.Combine(handler2, value);
                    extractingItemResources = System.Threading.Interlocked.CompareExchange(ref _extractingItemResources, handler3, handler2);

                } while (extractingItemResources != handler2);
            }
            // Removal here follows the same retry loop, so it can't lose a concurrent change.
            remove
            {
                EventHandler<ItemEventArgs> handler2;
                EventHandler<ItemEventArgs> extractingItemResources = _extractingItemResources;
                do
                {
                    handler2 = extractingItemResources;
                    EventHandler<ItemEventArgs> handler3 = (EventHandler<ItemEventArgs>)Delegate.Remove(handler2, value);
                    extractingItemResources = System.Threading.Interlocked.CompareExchange(ref _extractingItemResources, handler3, handler2);
                } while (extractingItemResources != handler2);
            }
        }
        
        /// <summary>
        /// This pairs ExtractingItemResources (done false) with ExtractedItemResources (done true),
        /// using ItemEventArgs.
        /// </summary>
        internal static void NotifyExtractItemResources(object sender, ItemEventArgs ie, bool done)
        {
            if (!done)
                _extractingItemResources.Raise(sender, ie);
            else
                _extractedItemResources.Raise(sender, ie);
        }

        /// <summary>
        /// The backing delegate for PostProcessedItem, the "after" half of the item post-processing
        /// pair.
        /// </summary>
        static EventHandler<ItemEventArgs> _postProcessedItem;
        public static event EventHandler<ItemEventArgs> PostProcessedItem
        {
            add
            {
                EventHandler<ItemEventArgs> handler2;
                EventHandler<ItemEventArgs> postProcessedItem = _postProcessedItem;
                do
                {
                    handler2 = postProcessedItem;
                    EventHandler<ItemEventArgs> handler3 = (EventHandler<ItemEventArgs>)Delegate.Combine(handler2, value);
                    postProcessedItem =  System.Threading.Interlocked.CompareExchange(ref _postProcessedItem, handler3, handler2);
                } while (postProcessedItem != handler2);
            }
            remove
            {
                EventHandler<ItemEventArgs> handler2;
                EventHandler<ItemEventArgs> postProcessedItem = _postProcessedItem;
                do
                {
                    handler2 = postProcessedItem;
                    EventHandler<ItemEventArgs> handler3 = (EventHandler<ItemEventArgs>)Delegate.Remove(handler2, value);
                    postProcessedItem =  System.Threading.Interlocked.CompareExchange(ref _postProcessedItem, handler3, handler2);
                } while (postProcessedItem != handler2);
            }
        }

        /// <summary>
        /// The backing delegate for PostProcessingItem, raised by NotifyPostProcessItem when done
        /// is false.
        /// </summary>
        static EventHandler<ItemEventArgs> _postProcessingItem;
        public static event EventHandler<ItemEventArgs> PostProcessingItem
        {
            add
            {   
                EventHandler<ItemEventArgs> handler2;
                EventHandler<ItemEventArgs> postProcessingItem = _postProcessingItem;
                do
                {
                    handler2 = postProcessingItem;
                    EventHandler<ItemEventArgs> handler3 = (EventHandler<ItemEventArgs>)Delegate.Combine(handler2, value);
                    postProcessingItem = System.Threading.Interlocked.CompareExchange(ref _postProcessingItem, handler3, handler2);
                } while (postProcessingItem != handler2);
            }
            // The same compare-and-swap removal as every other event here.
            remove
            {
                EventHandler<ItemEventArgs> handler2;
                EventHandler<ItemEventArgs> postProcessingItem = _postProcessingItem;
                do
                {
                    handler2 = postProcessingItem;
                    EventHandler<ItemEventArgs> handler3 = (EventHandler<ItemEventArgs>)Delegate.Remove(handler2, value);
                    postProcessingItem = System.Threading.Interlocked.CompareExchange(ref _postProcessingItem, handler3, handler2);
                } while (postProcessingItem != handler2);
            }
        }

        /// <summary>
        /// This raises PostProcessingItem when done is false and PostProcessedItem when it is true,
        /// matching the other Notify methods.
        /// </summary>
        internal static void NotifyPostProcessItem(object sender, ItemEventArgs ie, bool done)
        {
            if (!done)
                _postProcessingItem.Raise(sender, ie);
            else
                _postProcessedItem.Raise(sender, ie);
        }
        #endregion
    }
}
