// Stand-in for the CMS host's own tree menu actions (umbraco.BusinessLogic.Actions): New, Delete, Refresh and the
// menu separator. Not the host itself; the shell's script (umbraco.aspx) defines the functions they call.
using umbraco.interfaces;

namespace umbraco.BusinessLogic.Actions
{
    /// <summary>Opens the create dialog of the action node's type (create.aspx).</summary>
    public class ActionNew : IAction
    {
        public static readonly ActionNew Instance = new ActionNew();
        public char Letter { get { return 'C'; } }
        public bool ShowInNotifier { get { return true; } }
        public bool CanBePermissionAssigned { get { return true; } }
        public string Icon { get { return "icon-add"; } }
        public string Alias { get { return "create"; } }
        public string JsFunctionName { get { return "actionNew()"; } }
        public string JsSource { get { return null; } }
    }

    /// <summary>Runs the delete task of the action node's type.</summary>
    public class ActionDelete : IAction
    {
        public static readonly ActionDelete Instance = new ActionDelete();
        public char Letter { get { return 'D'; } }
        public bool ShowInNotifier { get { return true; } }
        public bool CanBePermissionAssigned { get { return true; } }
        public string Icon { get { return "icon-delete"; } }
        public string Alias { get { return "delete"; } }
        public string JsFunctionName { get { return "actionDelete()"; } }
        public string JsSource { get { return null; } }
    }

    /// <summary>Reloads the action node's children.</summary>
    public class ActionRefresh : IAction
    {
        public static readonly ActionRefresh Instance = new ActionRefresh();
        public char Letter { get { return 'L'; } }
        public bool ShowInNotifier { get { return false; } }
        public bool CanBePermissionAssigned { get { return false; } }
        public string Icon { get { return "icon-refresh"; } }
        public string Alias { get { return "refreshNode"; } }
        public string JsFunctionName { get { return "actionRefresh()"; } }
        public string JsSource { get { return null; } }
    }

    /// <summary>A line between menu entries.</summary>
    public class ContextMenuSeperator : IAction
    {
        public static readonly ContextMenuSeperator Instance = new ContextMenuSeperator();
        public char Letter { get { return ','; } }
        public bool ShowInNotifier { get { return false; } }
        public bool CanBePermissionAssigned { get { return false; } }
        public string Icon { get { return ""; } }
        public string Alias { get { return ""; } }
        public string JsFunctionName { get { return ""; } }
        public string JsSource { get { return null; } }
    }
}
