/*
 * A generic base for services that persist a TType through a repository of TEntity inside Umbraco
 * scopes. Insert opens a scope, ensures an Id, dispatches a cancelable "Creating" event, maps the
 * item to an entity, saves it, maps the entity back and dispatches "Created". Events go through
 * the scope's dispatcher under names built from the TType name, and their args come from
 * ServiceEventArgsFactory. The single-argument overloads all pass null additional data to the
 * fuller overloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Core;
using Umbraco.Core.Cache;
using Umbraco.Core.Events;
using Umbraco.Core.Models.Entities;
using Umbraco.Core.Persistence;
using Umbraco.Core.Scoping;
using Umbraco.Forms.Core.Extensions;
using Umbraco.Forms.Core.Helpers;
using Umbraco.Forms.Core.Interfaces;

namespace Umbraco.Forms.Core.Services
{
    internal partial class BaseService<TEventArgs, TRepository, TType, TEntity> : IBaseService<TEventArgs, TType, TEntity>
        where TEventArgs : CancellableEventArgs
        where TRepository : IReadWriteQueryRepository<Guid, TEntity>
        where TType : IType
        where TEntity : IEntity
    {
        private readonly IAppPolicyCache _appCache;
        private readonly string _cacheKeys;

        public BaseService(
            IUmbracoMapper mapper,
            IScopeProvider scopeProvider,
            IAppPolicyCache appCache,
            TRepository repository,
            string cacheKeys)
        {
            Mapper = mapper;
            ScopeProvider = scopeProvider;
            _appCache = appCache;
            Repository = repository;
            _cacheKeys = cacheKeys;
        }

        public event EventHandler<TEventArgs> Creating;
        public event EventHandler<TEventArgs> Created;
        public event EventHandler<TEventArgs> Saving;
        public event EventHandler<TEventArgs> Saved;
        public event EventHandler<TEventArgs> Updating;
        public event EventHandler<TEventArgs> Updated;
        public event EventHandler<TEventArgs> Deleting;
        public event EventHandler<TEventArgs> Deleted;

        protected TRepository Repository { get; }
        protected IUmbracoMapper Mapper { get; }
        protected IScopeProvider ScopeProvider { get; }

        protected TEventArgs GetEventArgs(TType item, Dictionary<string, object> additionalData)
        {
            return ServiceEventArgsFactory.GetEventArgs<TEventArgs, TType>(item, additionalData);
        }

        protected void Dispatch(IScope scope, EventHandler<TEventArgs> eventHandler, TType item, Dictionary<string, object> additionalData, string name)
        {
            // The event name is the TType name plus the suffix, so a TType named Form with name
            // "Created" gives "FormCreated".
            scope.Events.Dispatch(eventHandler, this, GetEventArgs(item, additionalData), typeof(TType).Name + name);
        }

        protected bool DispatchCancelable(IScope scope, EventHandler<TEventArgs> eventHandler, TType item, Dictionary<string, object> additionalData, string name)
        {
            // The result tells the caller whether to stop; Insert treats true as the signal to
            // skip saving.
            return scope.Events.DispatchCancelable(eventHandler, this, GetEventArgs(item, additionalData), typeof(TType).Name + name);
        }

        /// <summary>
        /// These On methods invoke the event directly on the calling thread, outside any scope
        /// dispatcher, and hand back the delegate for further use.
        /// </summary>
        protected EventHandler<TEventArgs> OnCreating(TEventArgs args)
        {
            Creating?.Invoke(this, args);
            return Creating;
        }

        protected EventHandler<TEventArgs> OnCreated(TEventArgs args)
        {
            Created?.Invoke(this, args);
            return Created;
        }

        protected EventHandler<TEventArgs> OnSaving(TEventArgs args)
        {
            Saving?.Invoke(this, args);
            return Saving;
        }

        protected EventHandler<TEventArgs> OnSaved(TEventArgs args)
        {
            Saved?.Invoke(this, args);
            return Saved;
        }

        protected EventHandler<TEventArgs> OnUpdating(TEventArgs args)
        {
            Updating?.Invoke(this, args);
            return Updating;
        }

        protected EventHandler<TEventArgs> OnUpdated(TEventArgs args)
        {
            Updated?.Invoke(this, args);
            return Updated;
        }

        protected EventHandler<TEventArgs> OnDeleting(TEventArgs args)
        {
            Deleting?.Invoke(this, args);
            return Deleting;
        }

        protected EventHandler<TEventArgs> OnDeleted(TEventArgs args)
        {
            Deleted?.Invoke(this, args);
            return Deleted;
        }

        public virtual TType Insert(TType item)
        {
            return Insert(item, null);
        }

        public virtual TType Insert(TType item, Dictionary<string, object> additionalData)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            using (var scope = ScopeProvider.CreateScope())
            {
                // The Id is assigned before Creating is dispatched, so handlers, and an item
                // returned after a cancel, already carry it.
                if (item.Id == Guid.Empty) item.Id = Guid.NewGuid();

                // A true result ends the insert early: the scope is completed and the item
                // returned without mapping or saving.
                if (DispatchCancelable(scope, Creating, item, additionalData, "Creating"))
                {
                    scope.Complete();
                    return item;
                }

                // The item is mapped to an entity for the save, then the saved entity is mapped
                // back, so the returned item reflects anything the save wrote onto the entity.
                var entity = Mapper.Map<TEntity>(item);
                Save(entity, item, additionalData);
                item = Mapper.Map<TType>(entity);

                // Created is dispatched with the remapped item, not the one passed in.
                Dispatch(scope, Created, item, additionalData, "Created");

                // Without Complete the scope would not commit when it is disposed.
                scope.Complete();
            }

            return item;
        }

        public virtual void Save(TEntity entity, TType item)
        {
            Save(entity, item, null);
        }

        public virtual TType Update(TType item)
        {
            return Update(item, null);
        }

        public virtual IEnumerable<TType> Update(IEnumerable<TType> items)
        {
            // ToList snapshots the items first; each Update result is discarded.
            items.ToList().ForEach(p => this.Update(p, null));
            // The input sequence is returned as given, not the objects Update produced.
            return items;
        }

        public virtual void Delete(Guid id)
        {
            // The item is fetched by id and then deleted through the item-based overload with no
            // additional data.
            Delete(Get(id), null);
        }

        public virtual bool Delete(TType item)
        {
            return Delete(item, null);
        }
    }
}
