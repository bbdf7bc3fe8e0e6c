/*
 * Holds cancellable event data for a folder event. It records the folder and the local time at
 * which the args were created.
 */
namespace Umbraco.Forms.Core {
    using System;
    using System.Collections.Generic;

    using Umbraco.Core.Events;
    using Umbraco.Forms.Core.Models;

    public class FolderEventArgs : CancellableEventArgs {

        public FolderEventArgs(Folder folder) {
            this.Started = DateTime.Now;
            this.Folder = folder;
        }

        /// <summary>
        /// Passes canCancel as true, a new message collection and the caller's extra data on to the
        /// base class.
        /// </summary>
        public FolderEventArgs(Folder folder, Dictionary<string, object> additionalData) : base(true, new EventMessages(), additionalData) {
            this.Started = DateTime.Now;
            this.Folder = folder;
        }

        public Folder Folder { get; set; }

        public DateTime Started { get; set; }
    }

}
