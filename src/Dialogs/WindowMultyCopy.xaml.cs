using System.Windows;
using KIWIMonitor.ViewModels;

namespace KIWIMonitor.Dialogs
{
    /// <summary>
    /// Параметры множественного копирования; поля читает вызывающий код после ShowDialog() == true.
    /// </summary>
    public partial class WindowMultyCopy : Window
    {
        public WindowMultyCopy(MultyCopyParams mcp)
        {
            InitializeComponent();
            DataContext = mcp;
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
