/*
 * Generic contract for services that create, read, update and delete items of type TType, backed
 * by persisted entities of type TEntity. Each kind of change has a present-tense and past-tense
 * event pair whose handlers receive TEventArgs.
 */
using System;
using System.Collections.Generic;
using Umbraco.Core.Models.Entities;
using Umbraco.Forms.Core.Interfaces;

namespace Umbraco.Forms.Core.Services
{
    public interface IBaseService<TEventArgs, TType, TEntity>
        where TEventArgs : EventArgs
        where TType : IType
        where TEntity : IEntity
    {
        event EventHandler<TEventArgs> Created;
        event EventHandler<TEventArgs> Creating;
        event EventHandler<TEventArgs> Deleted;
        event EventHandler<TEventArgs> Deleting;
        event EventHandler<TEventArgs> Saved;
        event EventHandler<TEventArgs> Saving;
        event EventHandler<TEventArgs> Updated;
        event EventHandler<TEventArgs> Updating;
        void Delete(Guid id);
        bool Delete(TType item);
        /// <summary>
        /// Reads come in three forms: with no id, with one Guid, or with an array of Guids.
        /// </summary>
        IEnumerable<TType> Get();
        TType Get(Guid id);
        IEnumerable<TType> Get(Guid[] ids);
        TType Insert(TType item);
        /// <summary>
        /// Save takes both the persisted entity and the item, so callers must supply them as a
        /// matching pair.
        /// </summary>
        void Save(TEntity entity, TType item);
        IEnumerable<TType> Update(IEnumerable<TType> items);
        TType Update(TType item);
    }
}
