/*
 * Two helpers raise an EventHandler only when it has subscribers, and one of them also reports
 * whether any handler asked to cancel through CancelEventArgs.
 */
using System;
using System.ComponentModel;

namespace Umbraco.Forms.Core.Extensions
{
    public static class EventExtensions
    {
        public static void Raise<T>(this EventHandler<T> handler, object sender, T args)
            where T : EventArgs
        {
            if (handler == null) return;
            handler(sender, args);
        }

        public static bool RaiseAndContinue<T>(this EventHandler<T> handler, object sender, T args)
            where T : CancelEventArgs
        {
            // With no subscribers nothing can cancel, so the caller is told to continue.
            if (handler == null) return true;
            handler(sender, args);
            // Handlers share one args instance, so a Cancel set by any handler is still seen here
            // unless a later handler clears it.
            return args.Cancel == false;
        }
    }
}
