// Stand-in for the CMS host's back-office contracts (umbraco.interfaces): tree menu actions and the create/delete
// tasks that create/UI.xml names. Not the host itself; only the members the parts implement and call.
namespace umbraco.interfaces
{
    /// <summary>A tree menu entry: label key (lang area "actions"), icon, letter, and the script it runs.</summary>
    public interface IAction
    {
        char Letter { get; }
        bool ShowInNotifier { get; }
        bool CanBePermissionAssigned { get; }
        string Icon { get; }
        string Alias { get; }
        string JsFunctionName { get; }
        string JsSource { get; }
    }

    /// <summary>The create/delete task of a tree node type.</summary>
    public interface ITask
    {
        int ParentID { get; set; }
        int TypeID { get; set; }
        int UserId { get; set; }
        string Alias { get; set; }
        bool Save();
        bool Delete();
    }

    /// <summary>A task that names the page to open after it ran.</summary>
    public interface ITaskReturnUrl : ITask
    {
        string ReturnUrl { get; }
    }
}
