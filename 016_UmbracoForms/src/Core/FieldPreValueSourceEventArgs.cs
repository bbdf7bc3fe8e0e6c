/*
 * Carries the prevalue source that a create, save or delete event is about. Because the args are
 * cancellable, handlers can ask for the operation to be cancelled.
 */
namespace Umbraco.Forms.Core {
    using Umbraco.Core.Events;
    using Umbraco.Forms.Core.Interfaces;

    public class FieldPreValueSourceEventArgs : CancellableEventArgs {
        public FieldPreValueSourceEventArgs(IFieldPreValueSource fieldPreValueSource) {
            this.FieldPreValueSource = fieldPreValueSource;
        }

        public IFieldPreValueSource FieldPreValueSource { get; set; }
        
    }

}
