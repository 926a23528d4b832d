using System.Windows.Controls;

namespace KIWIMonitor.Controls
{
    public partial class ToolBoxControl : UserControl
    {
        public ToolBoxControl()
        {
            // Creates the tbcExpander Expander from the XAML before anything references it.
            this.InitializeComponent();
        }
    }
}
