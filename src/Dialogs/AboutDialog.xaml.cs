using System.Windows;

namespace KIWIMonitor.Dialogs
{
    /// <summary>
    /// Окно "О программе"; VersionString заполняет вызывающий.
    /// </summary>
    public partial class AboutDialog : Window
    {
        public AboutDialog()
        {
            InitializeComponent();
        }
    }
}
