using System;
using System.ComponentModel;

namespace Umbraco.Courier.Core.Helpers.Serialization
{
    /// <summary>
    /// Allows <code>System.String</code> to be easiness traversed
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Obsolete("This is not used, it will be removed in future versions")]
    internal class StringWalker
    {
        public StringWalker(string s)
        {
            _s = s;
            // Starts before the first char, so the first MoveNext() moves to 0. Calling
            // CharAtIndex() before that reads index -1 and throws.
            this.Index = -1;
        }

        public Int32 Index { get; set; }

        public Char CharAtIndex()
        {
            return _s[this.Index];
        }

        /// <summary>
        /// Increases the <code>Index</code> field. 
        /// This method should be called before accessing a members 
        /// by <code>Index</code> — <code>CharAtIndex()</code>
        /// </summary>
        /// <returns><c>false</c> if the last char in <c>string</c> has already been accessed;
        /// <code>true</code> — <em>otherwise</em></returns>
        public Boolean MoveNext()
        {
            // For an empty string Length - 1 is -1, the starting Index, so nothing is ever walked.
            if (this.Index == _s.Length - 1)
            {
                return false;
            }

            this.Index += 1;
            return true;
        }

        private String _s;
    }
}
