/*
 * Carries out create and delete tasks for Courier revisions through RevisionStorage, each call
 * inside its own ExecutionContext. The return URL after a save points to the revision edit page
 * for the new alias.
 */
using System.Web;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Storage;
using Umbraco.Courier.UI.Trees;
using umbraco.interfaces;

namespace Umbraco.Courier.UI.Tasks
{
    public class RevisionTasks : ITaskReturnUrl
    {
        public string ReturnUrl
        {
            get;
            set;
        }

        public string Alias
        {
            get;
            set;
        }

        public int ParentID
        {
            get;
            set;
        }

        public int TypeID
        {
            get;
            set;
        }

        public int UserId
        {
            get;
            set;
        }

        /// <summary>
        /// Alias comes in as an encoded tree node id, so it is decoded before the delete. Save, by
        /// contrast, uses it as it stands.
        /// </summary>
        public bool Delete()
        {
            using (var ctx = new ExecutionContext())
            {
                using (RevisionStorage revisionStorage = new RevisionStorage(ctx))
                {
                    revisionStorage.Delete(CompatibilityHelper.DecodeTreeNodeId(Alias));
                    // The method returns true whenever no exception is thrown, and exceptions from
                    // storage propagate to the caller.
                    return true;
                }
            }
        }

        public bool Save()
        {
            using (var ctx = new ExecutionContext())
            {
                using (RevisionStorage revisionStorage = new RevisionStorage(ctx))
                {
                    revisionStorage.Create(Alias);

                    // ReturnUrl is set only after Create succeeds, and the alias is appended
                    // exactly as received.
                    ReturnUrl = UIConfiguration.RevisionEditPage + "?revision=" + Alias;

                    return true;
                }
            }
        }



      
    }
}
