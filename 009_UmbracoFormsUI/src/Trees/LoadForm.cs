/*
 * Builds the back-office tree of forms one level per request, choosing the level from the form,
 * folder or archive query value. With none of them set, Render emits the top level: an Archive
 * node if any archived forms exist, one folder node per distinct name prefix before '/', then the
 * forms whose names have no '/'. A form value yields that form's Workflows and Entries children.
 * An archive value lists archived forms with menus from CreateFormAllowedActions, and a folder
 * value lists the forms under that prefix. Each node's Source URL puts these values back into
 * tree.aspx, so expanding a node runs Render again for the next level, and node Actions call the
 * functions RenderJS emits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.UI;
using umbraco.BusinessLogic;
using umbraco.cms.presentation.Trees;
using umbraco.BusinessLogic.Actions;
using umbraco.interfaces;
using System.Web;
using Umbraco.Forms.Data.Storage;
using Umbraco.Forms.Core;
using Umbraco.Forms.UI.Trees;

namespace Umbraco.Forms.UI.Trees
{
    public class LoadForm : BaseTree
    {
        public LoadForm(string application) : base(application) { }

        protected override void CreateRootNode(ref XmlTreeNode rootNode)
        {
            rootNode.Icon = FolderIcon;
            rootNode.OpenIcon = FolderIconOpen;
            rootNode.NodeType = TreeAlias;
            rootNode.NodeID = "init";
        }

        /// <summary>
        /// Users who can manage forms get New, Import and Refresh, split by separators. For anyone
        /// else the ref list is replaced with an empty one, so the root shows no menu entries at
        /// all.
        /// </summary>
        protected override void CreateRootNodeActions(ref List<IAction> actions)
        {
            if (Security.CanCurrentUserManageForms())
            {
                actions.Add(ActionNew.Instance);
                actions.Add(ContextMenuSeperator.Instance);
                actions.Add(ActionImportForm.Instance);
                actions.Add(ContextMenuSeperator.Instance);
                actions.Add(ActionRefresh.Instance);
            }
            else
            {
                actions = new List<IAction>();
            }
        }

        /// <summary>
        /// Ordinary form nodes take the non-archived menu, which offers Archive rather than
        /// Unarchive.
        /// </summary>
        protected override void CreateAllowedActions(ref List<IAction> actions)
        {
            CreateFormAllowedActions(ref actions, false);
        }

        /// <summary>
        /// Builds a form node's menu as Export, separator, Archive or Unarchive, separator, then
        /// the base class's actions. Without the manage-forms permission the caller's list is
        /// replaced, so anything already in it is dropped.
        /// </summary>
        private void CreateFormAllowedActions(ref List<IAction> actions, Boolean archived)
        {
            if (Security.CanCurrentUserManageForms())
            {
                actions.Add(ActionExportForm.Instance);
                actions.Add(ContextMenuSeperator.Instance);

                if (!archived)
                {
                    actions.Add(ActionArchiveForm.Instance);
                }
                else
                {
                    actions.Add(ActionUnarchiveForm.Instance);
                }

                actions.Add(ContextMenuSeperator.Instance);

                // The base actions are appended last, so they always follow the form-specific
                // entries.
                base.CreateAllowedActions(ref actions);

            }
            else
            {
                actions = new List<IAction>();
            }
        }

        /// <summary>
        /// FunctionToCall takes precedence: when set, openForm only forwards the guid to that
        /// function, and openFormEntries and openFormWorkflows are not defined. Outside a dialog,
        /// three functions point the right frame at an edit page with the guid in its query string.
        /// In a dialog, openForm passes the guid to dialogHandler on the opener window if there is
        /// one, otherwise on the parent.
        /// </summary>
        public override void RenderJS(ref StringBuilder Javascript)
        {
            if (!string.IsNullOrEmpty(FunctionToCall))
            {
                Javascript.Append("function openForm(guid) {\n");
                Javascript.Append(FunctionToCall + "(guid)\n");
                Javascript.Append("}\n");
            }
            else if (!IsDialog)
            {
                Javascript.Append("function openForm(guid){");
                Javascript.Append("parent.right.document.location.href = 'plugins/umbracoContour/editForm.aspx?guid=' + guid;");
                Javascript.Append("}");

                Javascript.Append("function openFormEntries(guid){");
                Javascript.Append("parent.right.document.location.href = 'plugins/umbracoContour/editFormEntries.aspx?guid=' + guid;");
                Javascript.Append("}");

                Javascript.Append("function openFormWorkflows(guid){");
                Javascript.Append("parent.right.document.location.href = 'plugins/umbracoContour/editFormWorkflows.aspx?guid=' + guid;");
                Javascript.Append("}");
            }
            else
            {
                Javascript.Append(@"
                function openForm(guid) {
	                if (parent.opener)
		                parent.opener.dialogHandler(guid);
	                else
		                parent.dialogHandler(guid);	
                }

                ");
            }
        }

        public override void Render(ref XmlTree tree)
        {
            FormStorage fs = new FormStorage();

            string formString = string.Empty;
            // Each value stays empty unless its key text appears in the raw query string. The
            // branches below test them in the order form, archive, folder, so the first non-empty
            // one decides what level is rendered.
            if (HttpContext.Current.Request.QueryString.ToString().IndexOf("form=") >= 0)
                formString = HttpContext.Current.Request.QueryString.Get("form");

            string folder = string.Empty;
            if (HttpContext.Current.Request.QueryString.ToString().IndexOf("folder=") >= 0)
                folder = HttpContext.Current.Request.QueryString.Get("folder");
         
            string archiveString = string.Empty;
            if (HttpContext.Current.Request.QueryString.ToString().IndexOf("archive=") >= 0)
                archiveString = HttpContext.Current.Request.QueryString.Get("archive");

            // With no value set this is the top level, which is rendered in three passes: the
            // archive node, then folders, then unfoldered forms.
            if (formString == string.Empty && archiveString == string.Empty && folder == string.Empty)
            {
                // Render archive folder
                if (fs.GetAllForms(true).Any())
                {
                    // The Archive node exists only when at least one archived form exists. Its
                    // Source sets archive=true, so expanding it runs the archive branch. A null
                    // Menu gives it no context menu.
                    XmlTreeNode node = XmlTreeNode.Create(this);
                    node.NodeID = "0";
                    node.Text = "Archive";
                    node.Icon = FolderIcon;
                    // The rnd value is a new Guid each time, so the Source URL differs on every
                    // render.
                    node.Source = "tree.aspx?archive=true&app=" + m_app + "&treeType=" + HttpContext.Current.Request.QueryString["treeType"] + "&rnd=" + Guid.NewGuid();

                    node.Menu = null;

                    tree.Add(node);
                }

                // Render folders
                List<Form> forms = fs.GetAllForms(false).OrderBy(f => f.Name).ToList();
                // A folder is the text before the first '/', so "Contact/Signup" gives "Contact"
                // and "a/b/c" gives "a". Only forms the user can access contribute, so a folder
                // whose forms are all hidden gets no node.
                List<string> folders = forms.Where(f => Security.HasAccessToForm(f.Id) && f.Name.Contains("/")).Select(folderForm => folderForm.Name.Split(new char[] { '/' })[0]).ToList();
                List<string> uniqueFolders = new List<string>();

                // Removes duplicates while keeping first-seen order, so folders come out in the
                // order of the name-sorted forms; for example ["A","A","B"] becomes ["A","B"].
                foreach (string checkFolder in folders)
                {
                    if (!uniqueFolders.Contains(checkFolder))
                        uniqueFolders.Add(checkFolder);
                }

                foreach (string uniqueFolder in uniqueFolders)
                {
                    XmlTreeNode node = XmlTreeNode.Create(this);
                    // The folder name serves as both id and label. The folder= value in Source
                    // routes expansion to the folder branch, and Refresh is its only menu entry.
                    node.NodeID = uniqueFolder;
                    node.Text = uniqueFolder;
                    node.Icon = "icon_folder.gif";
                    node.HasChildren = true;
                    node.Source = "tree.aspx?folder=" + uniqueFolder + "&app=" + m_app + "&treeType=" + HttpContext.Current.Request.QueryString["treeType"] + "&rnd=" + Guid.NewGuid();
                    node.Menu = new List<IAction>() { ActionRefresh.Instance };

                    tree.Add(node);
                }

                // render forms
               
                foreach (Form form in forms.Where(f => !f.Name.Contains("/")))
                {
                    // Forms whose names contain '/' are skipped here, because they appear only
                    // under their folder node.
                    Form thisForm = form;
                    
                    if (Security.HasAccessToForm(thisForm.Id))
                    {
                        XmlTreeNode node = XmlTreeNode.Create(this);
                        node.NodeID = thisForm.Id.ToString();
                        node.Text = thisForm.Name;
                        if (CompatibilityHelper.IsVersion7OrNewer)
                            node.Icon = "icon-autofill";
                        else
                            node.Icon = "icon_form.gif";
                        node.Action = "javascript:openForm('" + thisForm.Id + "')";

                        // don't allow sub-nodes in picker dialogs
                        if (!IsDialog)
                            node.Source = "tree.aspx?form=" + thisForm.Id.ToString() + "&app=" + m_app + "&treeType=" + HttpContext.Current.Request.QueryString["treeType"] + "&rnd=" + Guid.NewGuid();

                        // Children are flagged when either child node of the form branch could
                        // appear. The Workflows node needs manage-workflows plus edit rights on
                        // this form, and the Entries node needs local record storage.
                        if ((Security.CanCurrentUserManageWorkflows() && Security.CanCurrentUserEdit(thisForm.Id)) || thisForm.StoreRecordsLocally)
                            node.HasChildren = true;

                        // The node is passed by ref, so a handler that sets it to null keeps it
                        // out of the tree. The after event fires only for nodes that were actually
                        // added.
                        OnBeforeNodeRender(ref tree, ref node, EventArgs.Empty);

                        if (node != null)
                        {
                            tree.Add(node);

                            OnAfterNodeRender(ref tree, ref node, EventArgs.Empty);
                        }
                    }
                }
            }
            else if (!string.IsNullOrEmpty(formString))
            {
                // Render forms workflows
                if (Security.CanCurrentUserManageWorkflows() && Security.CanCurrentUserEdit(new Guid(formString)))
                {
                    // This is the same two-permission test used for HasChildren at the top level.
                    // new Guid throws FormatException if the form value is not a valid guid. The
                    // node id is the guid followed by "_workflow".
                    XmlTreeNode node = XmlTreeNode.Create(this);
                    node.NodeID = formString + "_workflow";
                    node.Text = "Workflows";
                    if (CompatibilityHelper.IsVersion7OrNewer)
                        node.Icon = "icon-mindmap";
                    else
                        node.Icon = "icon_workflow.gif";
                    node.Action = "javascript:openFormWorkflows('" + formString + "')";
                    node.Menu = null;
                    node.NodeType = "Workflows";

                    tree.Add(node);
                }

                // Render forms store
                Form thisForm = fs.GetForm(new Guid(formString));

                // The form is loaded from the same guid, and the Entries child appears only when
                // the form stores records locally.
                if (thisForm.StoreRecordsLocally)
                {
                    XmlTreeNode node = XmlTreeNode.Create(this);
                    node.NodeID = formString + "_entries";
                    node.Text = "Entries";
                    if (CompatibilityHelper.IsVersion7OrNewer)
                        node.Icon = "icon-categories";
                    else
                        node.Icon = "icon_entries.gif";
                    node.Action = "javascript:openFormEntries('" + formString + "')";
                    node.Menu = null;

                    tree.Add(node);
                }
                
            } 
            else if (! string.IsNullOrEmpty(archiveString))
            {
                // Archived forms are listed flat and sorted by full name, with no folder grouping
                // and no before/after render events. HasChildren here checks only the
                // manage-workflows permission, without edit rights on the form.
                foreach (Form form in fs.GetAllForms(true).OrderBy(f => f.Name).ToList())
                {
                    Form thisForm = form;

                    if (Security.HasAccessToForm(thisForm.Id))
                    {
                        XmlTreeNode node = XmlTreeNode.Create(this);
                        node.NodeID = thisForm.Id.ToString();
                        node.Text = thisForm.Name;
                        node.Icon = "icon_form.gif";
                        node.Action = "javascript:openForm('" + thisForm.Id + "')";

                        // don't allow sub-nodes in picker dialogs
                        if (!IsDialog)
                            node.Source = "tree.aspx?form=" + thisForm.Id.ToString() + "&app=" + m_app + "&treeType=" + HttpContext.Current.Request.QueryString["treeType"] + "&rnd=" + Guid.NewGuid();

                        if (Security.CanCurrentUserManageWorkflows() || thisForm.StoreRecordsLocally)
                            node.HasChildren = true;

                        // Built with archived set to true, so the menu offers Unarchive in place
                        // of Archive.
                        List<IAction> actions = new List<IAction>();
                        CreateFormAllowedActions(ref actions, true);
                        node.Menu = actions;

                        tree.Add(node);
                    }
                }
            }
            else if (! string.IsNullOrEmpty(folder))
            {
                // Only forms whose text before the first '/' exactly equals the folder value are
                // listed, sorted by full name.
                List<Form> forms = fs.GetAllForms(false);
               
                foreach (Form form in forms.Where(f => f.Name.Contains("/") && f.Name.Split(new char[] {'/'})[0] == folder).OrderBy(f => f.Name).ToList())
                {
                    Form thisForm = form;

                    if (Security.HasAccessToForm(thisForm.Id))
                    {
                        XmlTreeNode node = XmlTreeNode.Create(this);
                        node.NodeID = thisForm.Id.ToString();
                        // The label is the segment after the first '/', so "Contact/Signup" shows
                        // "Signup" and "a/b/c" shows "b".
                        node.Text = thisForm.Name.Split(new char[] { '/' })[1];
                        node.Icon = "icon_form.gif";
                        node.Action = "javascript:openForm('" + thisForm.Id + "')";

                        // don't allow sub-nodes in picker dialogs
                        if (!IsDialog)
                            node.Source = "tree.aspx?form=" + thisForm.Id.ToString() + "&app=" + m_app + "&treeType=" + HttpContext.Current.Request.QueryString["treeType"] + "&rnd=" + Guid.NewGuid();

                        if ((Security.CanCurrentUserManageWorkflows() && Security.CanCurrentUserEdit(thisForm.Id)) || thisForm.StoreRecordsLocally)
                            node.HasChildren = true;

                        OnBeforeNodeRender(ref tree, ref node, EventArgs.Empty);

                        if (node != null)
                        {
                            tree.Add(node);

                            OnAfterNodeRender(ref tree, ref node, EventArgs.Empty);
                        }
                    }
                }
            }

            // The storage is disposed only after whichever branch ran has finished reading forms
            // from it.
            fs.Dispose();
        }

    }
}
