using System.Windows;

namespace KIWIMonitor
{
    /// <summary>
    /// Запрос пароля режима редактирования; вызывающий сверяет Password.
    /// </summary>
    public partial class WindowPassword : Window
    {
        public WindowPassword()
        {
            InitializeComponent();
        }

        public string Password => PasswordBox.Password;

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
