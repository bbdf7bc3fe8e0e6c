/*
 * Adapts the older file-storage interfaces for forms and prevalue sources onto the newer service
 * layer, so callers holding an IFormStorage or IPrevalueSourceStorage still reach the services.
 * Each proxy gets its service through the constructor and turns each supported storage call into
 * one call on that service. On the way, string ids become Guid values and directory or path
 * arguments are dropped. Storage members with no service counterpart either throw
 * NotImplementedException or return a fixed value. Most of these are marked Obsolete with error
 * set to true, so source code that references them fails to compile. The two proxies share no
 * state and need no call order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Umbraco.Forms.Core.Interfaces;
using Umbraco.Forms.Core.Models;
using Umbraco.Forms.Core.Services;
using Umbraco.Forms.Data.Storage;


namespace Umbraco.Forms.Core.Data.Storage
{
    /// <summary>
    /// Backwards compatibly proxy for IFormStorage
    /// </summary>
    internal class FormStorageProxy : IFormStorage
    {
        /// <summary>
        /// The proxy's only state; every forwarding member dereferences it, so a null service makes
        /// each of them throw NullReferenceException.
        /// </summary>
        private readonly IFormService _formService;

        public FormStorageProxy(IFormService formService) => _formService = formService;

        /// <summary>
        /// Obsolete with error set to true turns any source reference to these events, including a
        /// subscription, into a compile error; each message names the service event to use instead.
        /// </summary>
        [Obsolete("Use FormService Creating", true)]
        public event EventHandler<FormEventArgs> Creating;
        [Obsolete("Use FormService Created", true)]
        public event EventHandler<FormEventArgs> Created;
        [Obsolete("Use FormService Saving", true)]
        public event EventHandler<FormEventArgs> Saving;
        [Obsolete("Use FormService Saved", true)]
        public event EventHandler<FormEventArgs> Saved;
        [Obsolete("Use FormService Deleting", true)]
        public event EventHandler<FormEventArgs> Deleting;
        [Obsolete("Use FormService Deleted", true)]
        public event EventHandler<FormEventArgs> Deleted;

        /// <summary>
        /// Any call that still reaches this getter at run time, for example through the interface,
        /// throws NotImplementedException.
        /// </summary>
        [ExcludeFromCodeCoverage]
        [Obsolete("This is deprecated", true)]
        public string Folder => throw new NotImplementedException();

        /// <summary>
        /// Only the form is passed to the service, so directory and ignoreFieldCondtionRules change
        /// nothing; the caller gets back whatever Insert returns.
        /// </summary>
        [Obsolete("Use FormService Insert(Form form)")]
        public Form InsertForm(Form form, string directory = "", bool ignoreFieldCondtionRules = false)
        {
            return _formService.Insert(form);
        }

        /// <summary>
        /// The id and directory arguments are not passed on; only the form goes to Insert.
        /// </summary>
        [Obsolete("Use FormService Insert(Form form)")]
        public void SaveToFile(Form form, Guid id, string directory = "")
        {
            _formService.Insert(form);
        }

        [Obsolete("Use FormService Insert(Form form)")]
        public void SaveToFile(Form form, string id, string directory = "")
        {
            _formService.Insert(form);
        }

        [Obsolete("Use FormService Insert(Form form)")]
        public void SaveToSpecificPath(Form form, string id, string path)
        {
            _formService.Insert(form);
        }

        /// <summary>
        /// GetAll and GetAllForms both return the full sequence from Get(), so they yield the same
        /// result.
        /// </summary>
        [Obsolete("Use FormService Get()")]
        public IEnumerable<Form> GetAll()
        {
            return _formService.Get();
        }

        /// <summary>
        /// The folder string selects which service query runs.
        /// </summary>
        [Obsolete("Use FormService GetAtRoot() or GetFromFolder()")]
        public IEnumerable<Form> GetForms(string folder = "")
        {
            // Null and "" both count as the root, so GetForms() and GetForms(null) return
            // GetAtRoot().
            if (string.IsNullOrEmpty(folder))
            {
                return _formService.GetAtRoot();
            }
            else if (Guid.TryParse(folder, out var guid))
            {
                // Guid.TryParse accepts the standard formats, with or without hyphens or braces. A
                // string that is not a Guid, such as "Contact forms", falls through to an empty
                // sequence rather than an exception.
                return _formService.GetFromFolder(guid);
            }
            else
                return Enumerable.Empty<Form>();
        }

        [Obsolete("Use FormService Get()")]
        public IEnumerable<Form> GetAllForms()
        {
            return _formService.Get();
        }

        [Obsolete("Use FormService Get0(Guid id)")]
        public Form GetForm(Guid id)
        {
            return _formService.Get(id);
        }

        [Obsolete("Use FormService Get(string name)")]
        public Form GetForm(string name)
        {
            return _formService.Get(name);
        }

        /// <summary>
        /// Uses the same name-based Get as GetForm(string), so both return the same form for the
        /// same argument; this proxy holds no cache of its own.
        /// </summary>
        [Obsolete("Use FormService Get(string formDataName)")]
        public Form GetFormFromCache(string formDataName)
        {
            return _formService.Get(formDataName);
        }

        [Obsolete(" Use FormService Get(Guid id)")]
        public Form GetFromFile(Guid id)
        {
            return _formService.Get(id);
        }

        [Obsolete("Use FormService Get(Guid id)")]
        public Form GetFromFile(string id)
        {
            // new Guid(id) throws ArgumentNullException for null and FormatException for a
            // malformed string, before the service is called.
            return _formService.Get(new Guid(id));
        }

        [Obsolete("Use FormService Update(Form form)")]
        public Form UpdateForm(Form form, string directory = "")
        {
            // Directory is not forwarded; the result is the form returned by Update.
            return _formService.Update(form);
        }

        [Obsolete("Use FormService Delete(Form form)")]
        public void DeleteForm(Form form)
        {
            _formService.Delete(form);
        }

        [Obsolete("Use FormService Delete(Guid id)")]
        public void DeleteFile(Guid id)
        {
            _formService.Delete(id);
        }

        [Obsolete("Use FormService Delete(Guid id)")]
        public void DeleteFile(string id)
        {
            // Parses the id the same way as GetFromFile(string), so a malformed id throws before
            // anything is deleted.
            _formService.Delete(new Guid(id));
        }

        #region  Do not use anymore 

        /// <summary>
        /// The members in this region have no service equivalent; those that throw
        /// NotImplementedException fail on any call that reaches them.
        /// </summary>
        [ExcludeFromCodeCoverage]
        [Obsolete("This method is deprecated", true)]
        public Form InsertForm(string name, string directory = "")
        {
            throw new NotImplementedException();
        }

        [ExcludeFromCodeCoverage]
        [Obsolete("This method is deprecated", true)]
        public IDictionary<string, Form> GetAllAsDictionary()
        {
            throw new NotImplementedException();
        }


        /// <param name="directory">Not used anymore. But is still here to keep the older API intact</param>
        [ExcludeFromCodeCoverage]
        [Obsolete("This method is deprecated", true)]
        public IEnumerable<FormDirectory> GetDirectories(string directory = "")
        {
            // Returns an empty sequence instead of throwing, so run-time callers see no
            // directories.
            return Enumerable.Empty<FormDirectory>();
        }

        /// <param name="resultFilePath">NOT used anymore. results in string.Empty. But is needed to keep the interface intact</param>
        [ExcludeFromCodeCoverage]
        [Obsolete("This method is deprecated")]
        public bool TryFind(string id, out string resultFilePath)
        {
            // Reports success for every id, including one that matches no form, and hands back
            // string.Empty. Callers that branch on the result therefore always take the found
            // path, with an empty file path.
            resultFilePath = string.Empty;
            return true;
        }

        [ExcludeFromCodeCoverage]
        [Obsolete("This method is deprecated", true)]
        public string Find(string id)
        {
            throw new NotImplementedException();
        }

        [ExcludeFromCodeCoverage]
        [Obsolete("This method is deprecated", true)]
        public string GenerateFileName(string id, string directory = "")
        {
            throw new NotImplementedException();
        }

        #endregion
    }


    /// <summary>
    /// Backwards compatibly proxy for IPrevalueSourceStorage
    /// </summary>
    internal class PrevalueSourceStorageProxy : IPrevalueSourceStorage
    {
        /// <summary>
        /// Sole dependency of this proxy, playing the same role as _formService; a null service
        /// makes every forwarding call throw.
        /// </summary>
        private readonly IPrevalueSourceService _prevalueSourceService;

        public PrevalueSourceStorageProxy(IPrevalueSourceService prevalueSourceService) => _prevalueSourceService = prevalueSourceService;

        /// <summary>
        /// As with the form proxy, error set to true makes any source reference to these events a
        /// compile error.
        /// </summary>
        [Obsolete("Use PrevalueSourceStoragService Creating", true)]
        public event EventHandler<FieldPreValueSourceEventArgs> Creating;
        [Obsolete("Use PrevalueSourceStoragService Created", true)]
        public event EventHandler<FieldPreValueSourceEventArgs> Created;
        [Obsolete("Use PrevalueSourceStoragService Saving", true)]
        public event EventHandler<FieldPreValueSourceEventArgs> Saving;
        [Obsolete("Use PrevalueSourceStoragService Saved", true)]
        public event EventHandler<FieldPreValueSourceEventArgs> Saved;
        [Obsolete("Use PrevalueSourceStoragService Deleting", true)]
        public event EventHandler<FieldPreValueSourceEventArgs> Deleting;
        [Obsolete("Use PrevalueSourceStoragService Deleted", true)]
        public event EventHandler<FieldPreValueSourceEventArgs> Deleted;

        /// <summary>
        /// Throws NotImplementedException on any run-time read.
        /// </summary>
        [ExcludeFromCodeCoverage]
        [Obsolete("This is deprecated", true)]
        public string Folder => throw new NotImplementedException();

        /// <summary>
        /// Returns whatever the service's Insert returns for the prevalue source.
        /// </summary>
        [Obsolete("Use PrevalueSourceService Insert(IFieldPreValueSource prevaluesource)")]
        public IFieldPreValueSource InsertPrevalueSource(IFieldPreValueSource prevaluesource)
        {
            return _prevalueSourceService.Insert(prevaluesource);
        }

        /// <summary>
        /// The id and directory arguments are dropped; only the item is inserted.
        /// </summary>
        [Obsolete("Use PrevalueSourceService Insert(IFieldPreValueSource prevaluesource)")]
        public void SaveToFile(IFieldPreValueSource item, Guid id, string directory = "")
        {
            _prevalueSourceService.Insert(item);
        }

        [Obsolete("Use PrevalueSourceService Insert(IFieldPreValueSource prevaluesource)")]
        public void SaveToFile(IFieldPreValueSource item, string id, string directory = "")
        {
            _prevalueSourceService.Insert(item);
        }

        [Obsolete("Use PrevalueSourceService Insert(IFieldPreValueSource prevaluesource)")]
        public void SaveToSpecificPath(IFieldPreValueSource item, string id, string path)
        {
            _prevalueSourceService.Insert(item);
        }

        [Obsolete("Use PrevalueSourceService Get()")]
        public IEnumerable<IFieldPreValueSource> GetAll()
        {
            return _prevalueSourceService.Get();
        }

        /// <summary>
        /// Same query as GetAll, so both return the same sequence.
        /// </summary>
        [Obsolete("Use PrevalueSourceService Get()")]
        public IEnumerable<IFieldPreValueSource> GetAllPrevalueSources()
        {
            return _prevalueSourceService.Get();
        }

        [Obsolete("Use PrevalueSourceService Get(Guid id)")]
        public IFieldPreValueSource GetFromFile(Guid id)
        {
            return _prevalueSourceService.Get(id);
        }

        [Obsolete("Use PrevalueSourceService Get(Guid id)")]
        public IFieldPreValueSource GetFromFile(string id)
        {
            // A null or non-Guid id throws from the Guid constructor before the service is
            // reached.
            return _prevalueSourceService.Get(new Guid(id));
        }

        [Obsolete("Use PrevalueSourceService Get(Guid id)")]
        public IFieldPreValueSource GetPrevalueSource(Guid id)
        {
            return _prevalueSourceService.Get(id);
        }

        [Obsolete("Use PrevalueSourceService Update(IWorkflow workflow)")]
        public IFieldPreValueSource UpdatePreValueSource(IFieldPreValueSource prevaluesource)
        {
            // The caller receives the object that Update returns.
            return _prevalueSourceService.Update(prevaluesource);
        }

        [Obsolete("Use PrevalueSourceService Delete(Guid id)")]
        public void DeleteFile(Guid id)
        {
            // Deleting by Guid returns nothing here, while DeletePrevalueSource passes on the bool
            // from the service.
            _prevalueSourceService.Delete(id);
        }

        [Obsolete("Use PrevalueSourceService Delete(Guid id)")]
        public void DeleteFile(string id)
        {
            _prevalueSourceService.Delete(new Guid(id));
        }

        [Obsolete("Use PrevalueSourceService Delete(IFieldPreValueSource prevaluesource)")]
        public bool DeletePrevalueSource(IFieldPreValueSource prevaluesource)
        {
            // The bool is the service's result, passed through unchanged.
            return _prevalueSourceService.Delete(prevaluesource);
        }

        #region Do not use anymore


        [Obsolete("This method is deprecated", true)]
        public string Find(string id)
        {
            // Throws on any call; there is no file to locate.
            throw new NotImplementedException();
        }


        [ExcludeFromCodeCoverage]
        [Obsolete("This method is deprecated", true)]
        public string GenerateFileName(string id, string directory = "")
        {
            throw new NotImplementedException();
        }


        [ExcludeFromCodeCoverage]
        [Obsolete("This method is deprecated", true)]
        public IDictionary<string, IFieldPreValueSource> GetAllAsDictionary()
        {
            throw new NotImplementedException();
        }


        [ExcludeFromCodeCoverage]
        [Obsolete("This method is deprecated", true)]
        public string RootFolderPath()
        {
            // Throws on any call; the proxy has no root folder.
            throw new NotImplementedException();
        }

        [ExcludeFromCodeCoverage]
        [Obsolete("This method is deprecated", true)]
        public bool TryFind(string id, out string resultFilePath)
        {
            // Like the form proxy's TryFind, this always returns true with an empty path, whatever
            // id is given.
            resultFilePath = string.Empty;
            return true;
        }

        #endregion
    }
}
