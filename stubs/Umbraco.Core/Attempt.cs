// Stand-in for the CMS host's core (Umbraco.Core): value conversion with an attempt result. Not the host itself.
using System;
using System.ComponentModel;

namespace Umbraco.Core
{
    /// <summary>The outcome of an operation that may fail: success and its result.</summary>
    public struct Attempt<T>
    {
        public Attempt(bool success, T result) { Success = success; Result = result; }

        public bool Success { get; private set; }
        public T Result { get; private set; }

        public static implicit operator bool(Attempt<T> attempt) { return attempt.Success; }
    }

    public static partial class ObjectExtensions
    {
        /// <summary>Converts the value to T (IConvertible, or T's type converter); no success when it cannot.</summary>
        public static Attempt<T> TryConvertTo<T>(this object input)
        {
            if (input is T) return new Attempt<T>(true, (T)input);
            if (input == null) return new Attempt<T>(false, default(T));
            try
            {
                if (input is IConvertible && typeof(IConvertible).IsAssignableFrom(typeof(T)))
                    return new Attempt<T>(true, (T)Convert.ChangeType(input, typeof(T)));
                var converter = TypeDescriptor.GetConverter(typeof(T));
                if (converter.CanConvertFrom(input.GetType()))
                    return new Attempt<T>(true, (T)converter.ConvertFrom(input));
            }
            catch (Exception)
            {
            }
            return new Attempt<T>(false, default(T));
        }
    }
}
