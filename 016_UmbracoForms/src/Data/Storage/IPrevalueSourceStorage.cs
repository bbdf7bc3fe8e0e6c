/*
 * Older storage contract for prevalue sources, working with IFieldPreValueSource objects by Guid
 * or string id through file-oriented members such as GetFromFile, SaveToFile and RootFolderPath.
 * Every member except GetPrevalueSource carries an Obsolete attribute. Its text names the
 * replacement member or says the member is deprecated. The shape mirrors the data source storage
 * contract member for member, so a change to one usually has a counterpart in the other. Find
 * returns a path string, while TryFind returns a bool and hands the path back through
 * resultFilePath.
 */
using System;
using System.Collections.Generic;
using Umbraco.Forms.Core;
using Umbraco.Forms.Core.Interfaces;

namespace Umbraco.Forms.Data.Storage
{
    public interface IPrevalueSourceStorage
    {
        // events
        [Obsolete("Use PrevalueSourceStoragService Creating")]
        event EventHandler<FieldPreValueSourceEventArgs> Creating;
        [Obsolete("Use PrevalueSourceStoragService Created")]
        event EventHandler<FieldPreValueSourceEventArgs> Created;
        [Obsolete("Use PrevalueSourceStoragService Saving")]
        event EventHandler<FieldPreValueSourceEventArgs> Saving;
        [Obsolete("Use PrevalueSourceStoragService Saved")]
        event EventHandler<FieldPreValueSourceEventArgs> Saved;
        [Obsolete("Use PrevalueSourceStoragService Deleting")]
        event EventHandler<FieldPreValueSourceEventArgs> Deleting;
        [Obsolete("Use PrevalueSourceStoragService Deleted")]
        event EventHandler<FieldPreValueSourceEventArgs> Deleted;

        // properties
        [Obsolete("This method is deprecated")]
        string Folder { get; }

        // methods

        [Obsolete("Use PrevalueSourceService Get()")]
        IEnumerable<IFieldPreValueSource> GetAllPrevalueSources();
        /// <summary>
        /// The only member without an Obsolete attribute, making it the lookup to keep calling
        /// where this storage is still used.
        /// </summary>
        IFieldPreValueSource GetPrevalueSource(Guid id);
        [Obsolete("Use PrevalueSourceService Insert(IFieldPreValueSource prevaluesource)")]
        IFieldPreValueSource InsertPrevalueSource(IFieldPreValueSource prevaluesource);
        [Obsolete("Use PrevalueSourceService Delete(IFieldPreValueSource prevaluesource)")]
        bool DeletePrevalueSource(IFieldPreValueSource prevaluesource);
        [Obsolete("Use PrevalueSourceService Update(IFieldPreValueSource prevaluesource)")]
        IFieldPreValueSource UpdatePreValueSource(IFieldPreValueSource prevaluesource);


        [Obsolete("Use PrevalueSourceService Get()")]
        IEnumerable<IFieldPreValueSource> GetAll();
        [Obsolete("Use PrevalueSourceService Get()")]
        IDictionary<string, IFieldPreValueSource> GetAllAsDictionary();
        /// <summary>
        /// Guid and string id overloads exist for reading, deleting and saving, and both overloads
        /// of each point at the same kind of service method.
        /// </summary>
        [Obsolete("Use PrevalueSourceService Get(Guid id)")]
        IFieldPreValueSource GetFromFile(Guid id);
        [Obsolete("Use PrevalueSourceService Get(string id)")]
        IFieldPreValueSource GetFromFile(string id);
        [Obsolete("Use PrevalueSourceService Delete(Guid id)")]
        void DeleteFile(Guid id);
        [Obsolete("Use PrevalueSourceService Delete(string id)")]
        void DeleteFile(string id);
        [Obsolete("This method is deprecated")]
        string Find(string id);
        [Obsolete("Use PrevalueSourceService Insert(IFieldPreValueSource prevaluesource)")]
        void SaveToFile(IFieldPreValueSource item, Guid id, string directory = "");
        [Obsolete("Use PrevalueSourceService Insert(IFieldPreValueSource prevaluesource)")]
        void SaveToFile(IFieldPreValueSource item, string id, string directory = "");
        /// <summary>
        /// Takes a path argument in place of the directory argument that SaveToFile accepts.
        /// </summary>
        [Obsolete("Use PrevalueSourceService Insert(IFieldPreValueSource prevaluesource)")]
        void SaveToSpecificPath(IFieldPreValueSource item, string id, string path);
        [Obsolete("This method is deprecated")]
        string GenerateFileName(string id, string directory = "");
        /// <summary>
        /// Follows the Try pattern: the bool result says whether a path was found, and
        /// resultFilePath carries it out.
        /// </summary>
        [Obsolete("This method is deprecated")]
        bool TryFind(string id, out string resultFilePath);
        [Obsolete("This method is deprecated")]
        string RootFolderPath();
    }
}
