using System.Windows;

namespace KIWIMonitor.Dialogs
{
    /// <summary>
    /// Активация телеуправления: показывает код компьютера и принимает введенный пользователем код
    /// активации. Код сохраняется, и окно закрывается с true, только если он совпадает с тем, что
    /// проверяет программа.
    /// </summary>
    public partial class MessageActivationTUDialog : Window
    {
        private readonly string encodedGuid;

        public MessageActivationTUDialog(string encodedGuid)
        {
            InitializeComponent();
            this.encodedGuid = encodedGuid;
            GuidBox.Text = encodedGuid;
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            string key = KeyBox.Text.Trim();
            if (key == MainWindow.CalcKeyMachineGuidInverse(encodedGuid))
            {
                MainWindow.WriteTUKeyToRegistry(key);
                DialogResult = true;
            }
            else
                MessageBox.Show("Неверный код активации", "Активация не выполнена", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
}
