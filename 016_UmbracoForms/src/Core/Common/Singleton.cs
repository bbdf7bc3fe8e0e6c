namespace Umbraco.Forms.Core.Common
{
    /// <summary>
    /// The class for singletons.
    /// </summary>
    /// <typeparam name="T">
    /// The type for the singleton.
    /// </typeparam>
    public sealed class Singleton<T> where T : new()
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Singleton{T}"/> class.
        /// </summary>
        private Singleton()
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the instance of the singleton.
        /// </summary>
        public static T Instance
        {
            // T needs a public parameterless constructor; Singleton itself is never created, it
            // only hands out this shared value.
            get
            {
                // Nested's static field is first built on this read, so T is created lazily, once
                // per T, with thread-safe type initialization from the runtime.
                return Nested.instance;
            }
        }
        #endregion

        /// <summary>
        /// The nested.
        /// </summary>
        private class Nested
        {
            #region Static Fields

            /// <summary>
            /// The instance.
            /// </summary>
            internal static readonly T instance = new T();

            #endregion
        }
    }
}
