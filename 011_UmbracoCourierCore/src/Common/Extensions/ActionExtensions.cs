using System;
using System.Threading.Tasks;

namespace Umbraco.Courier.Core.Common.Extensions
{
    /// <summary>
    /// DelayFor is async void, so callers cannot await it. An exception thrown by act is not
    /// returned to the caller.
    /// </summary>
    public static class ActionExtensions
    {
        /// <summary>Invokes an Action after a specified amount of time.</summary>
        /// <param name="act">The Action to be invoked.</param>
        /// <param name="delay">The amount of time to delay before invoking the callback method specified by <paramref name="act"/>.</param>
        public static async void DelayFor(this Action act, TimeSpan delay)
        {
            await Task.Delay(delay);
            act();
        }
    }
}
