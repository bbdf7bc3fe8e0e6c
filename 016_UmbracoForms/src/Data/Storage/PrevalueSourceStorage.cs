/*
 * Stores field prevalue sources as files in the "prevaluesources" folder, using the inherited file
 * storage helpers. Reads go straight to those helpers. Insert, update and delete each open an
 * Umbraco scope, dispatch a before event, write or remove the file, dispatch an after event and
 * then complete the scope. If the file operation throws, Complete is skipped and the scope is
 * disposed without being completed.
 */
namespace Umbraco.Forms.Data.Storage {
    #region Using Directives

    using System;
    using System.Collections.Generic;

    using Umbraco.Core.IO;
    using Umbraco.Forms.Core;
    using Umbraco.Forms.Core.Data.Storage;
    using Umbraco.Forms.Core.Enums;
    using Umbraco.Forms.Core.Interfaces;
    using Umbraco.Core;

    #endregion

    public class PrevalueSourceStorage : BaseFileSystemStorage<FieldPreValueSource>, IDisposable {
        #region Constructors

        public PrevalueSourceStorage() { }
        public void Dispose() { }
        /// <summary>
        /// Looks up the static application context on every access. It is used only for its scope
        /// provider.
        /// </summary>
        private static ApplicationContext Current => ApplicationContext.Current;

        #endregion

        #region Events

        public event EventHandler<FieldPreValueSourceEventArgs> Creating;

        public event EventHandler<FieldPreValueSourceEventArgs> Created;

        public event EventHandler<FieldPreValueSourceEventArgs> Saving;

        public event EventHandler<FieldPreValueSourceEventArgs> Saved;

        public event EventHandler<FieldPreValueSourceEventArgs> Deleting;

        public event EventHandler<FieldPreValueSourceEventArgs> Deleted;

        #endregion

        #region Properties

        /// <summary>
        /// Overrides the base folder name under which these records are kept.
        /// </summary>
        public override string Folder => "prevaluesources";

        #endregion

        #region Methods

        public IEnumerable<FieldPreValueSource> GetAllPrevalueSources() {
            return this.GetAll();
        }

        public FieldPreValueSource GetPrevalueSource(Guid id) {
            return this.GetFromFile(id);
        }

        public FieldPreValueSource InsertPrevalueSource(FieldPreValueSource prevaluesource) {
                using (var scope = Current.ScopeProvider.CreateScope())
                {
                    // Any Id the caller set is replaced, so each insert gets a new identity and a
                    // new file.
                    prevaluesource.Id = Guid.NewGuid();

                    // Each event gets its own args object carrying the same source. The string
                    // names the event for the dispatcher.
                    scope.Events.Dispatch(this.Creating, this, new FieldPreValueSourceEventArgs(prevaluesource), "PreValueSourceCreating");
                    this.SaveToFile(prevaluesource, prevaluesource.Id);
                    scope.Events.Dispatch(this.Created, this, new FieldPreValueSourceEventArgs(prevaluesource), "PreValueSourceCreated");

                    scope.Complete();
                    return prevaluesource;
                }

        }

        public bool DeletePrevalueSource(FieldPreValueSource prevaluesource) {
                using (var scope = Current.ScopeProvider.CreateScope())
                {
                    scope.Events.Dispatch(this.Deleting, this, new FieldPreValueSourceEventArgs(prevaluesource), "PreValueSourceDeleting");
                    // The file is found by Id alone. The method returns true whenever no exception
                    // escapes.
                    this.DeleteFile(prevaluesource.Id);
                    scope.Events.Dispatch(this.Deleted, this, new FieldPreValueSourceEventArgs(prevaluesource), "PreValueSourceDeleted");

                    scope.Complete();
                    return true;
                }

        }

        public FieldPreValueSource UpdatePreValueSource(FieldPreValueSource prevaluesource) {
                using (var scope = Current.ScopeProvider.CreateScope())
                {
                    scope.Events.Dispatch(this.Saving, this, new FieldPreValueSourceEventArgs(prevaluesource), "PreValueSourceSaving");
                    // Writes under the existing Id, replacing that source's file. Unlike insert,
                    // no new Id is assigned.
                    this.SaveToFile(prevaluesource, prevaluesource.Id);
                    scope.Events.Dispatch(this.Saved, this, new FieldPreValueSourceEventArgs(prevaluesource), "PreValueSourceSaved");

                    scope.Complete();
                    return prevaluesource;
                }

        }

        #endregion
    }
}
