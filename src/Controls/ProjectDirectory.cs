/*
 * A TreeView subclass with an empty constructor and no added behaviour.
 */
using System.Windows.Controls;

namespace KIWIMonitor.Controls
{

    public class ProjectDirectory : TreeView
    {
        public ProjectDirectory()
        {

        }
    }

}
