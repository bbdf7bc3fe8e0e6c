/*
 * Exposes a shared provider collection of record set action types, read from Singleton<T>.Instance
 * on each access. The true flag on the Obsolete attribute makes any reference to this class a
 * compile error.
 */
using System;
using Umbraco.Core;
using Umbraco.Forms.Core.Common;
using Umbraco.Forms.Core.Enums;
using Umbraco.Forms.Core.Exceptions;
using Umbraco.Forms.Core.Models;

namespace Umbraco.Forms.Core.Providers
{
    [Obsolete("Need to use the NEW way", true)]
    public class RecordSetActionTypeProviderCollection : ProviderCollection<RecordSetActionType>
    {       
        public RecordSetActionTypeProviderCollection() { }
                       
        public static RecordSetActionTypeProviderCollection Instance
        {
            get
            {
                return Singleton<RecordSetActionTypeProviderCollection>.Instance;
            }
        }        
    }
}
