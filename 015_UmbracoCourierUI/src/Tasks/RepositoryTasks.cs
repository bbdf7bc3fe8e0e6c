/*
 * Declares an empty class with no members.
 */
using umbraco.interfaces;

namespace Umbraco.Courier.UI.Tasks
{
    public class RepositoryTasks
    {
        
    }
}
