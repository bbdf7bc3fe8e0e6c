// Stand-in for the CMS host (v7 era): scopes and their event dispatcher, as the forms add-on's storages use
// them. Not the host itself; only the members the parts call, doing the plain work.
using System;
using Umbraco.Core.Events;
using Umbraco.Core.Scoping;

namespace Umbraco.Core
{
    public partial class ApplicationContext
    {
        private readonly IScopeProvider _scopeProvider = new ScopeProvider();
        public IScopeProvider ScopeProvider { get { return _scopeProvider; } }
    }
}

namespace Umbraco.Core.Scoping
{
    public interface IScopeProvider
    {
        IScope CreateScope();
    }

    public interface IScope : IDisposable
    {
        IEventDispatcher Events { get; }
        void Complete();
    }

    /// <summary>Scopes of the file storages: no transaction; events are raised at once.</summary>
    public class ScopeProvider : IScopeProvider
    {
        public IScope CreateScope() { return new Scope(); }

        private class Scope : IScope
        {
            public IEventDispatcher Events { get; } = new ImmediateEventDispatcher();
            public void Complete() { }
            public void Dispose() { }
        }
    }
}

namespace Umbraco.Core.Events
{
    public interface IEventDispatcher
    {
        void Dispatch<TArgs>(EventHandler<TArgs> eventHandler, object sender, TArgs args, string eventName = null);
    }

    /// <summary>Invokes the handler when dispatched (the callers raise "-ing" before and "-ed" after the write).</summary>
    public class ImmediateEventDispatcher : IEventDispatcher
    {
        public void Dispatch<TArgs>(EventHandler<TArgs> eventHandler, object sender, TArgs args, string eventName = null)
        {
            if (eventHandler != null) eventHandler(sender, args);
        }
    }

    public class CancellableEventArgs : EventArgs
    {
        public CancellableEventArgs() : this(true) { }
        public CancellableEventArgs(bool canCancel) { CanCancel = canCancel; }
        public bool CanCancel { get; private set; }
        public bool Cancel { get; set; }
    }
}
