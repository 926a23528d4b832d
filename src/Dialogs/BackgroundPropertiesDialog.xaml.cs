using System.Windows;
using Microsoft.Win32;

namespace KIWIMonitor.Dialogs
{
    /// <summary>
    /// Фон схемы: картинка, её размер и смещение. The caller fills vm (and vm.diagram) before
    /// Show(); Apply writes them to the diagram and redraws the editor canvas.
    /// </summary>
    public partial class BackgroundPropertiesDialog : Window
    {
        public ViewModel vm = new ViewModel();

        public BackgroundPropertiesDialog()
        {
            InitializeComponent();
            DataContext = vm;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // BgUri is a field, so it is shown here once the caller has set it.
            BgUriBox.Text = vm.BgUri;
        }

        private void BtnBrowse_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new OpenFileDialog { Filter = "Изображения|*.png;*.jpg;*.jpeg;*.bmp;*.gif|Все файлы|*.*" };
            if (dlg.ShowDialog(this) == true)
                BgUriBox.Text = dlg.FileName;
        }

        private void BtnApply_Click(object sender, RoutedEventArgs e)
        {
            vm.BgUri = BgUriBox.Text;
            if (vm.diagram == null) return;
            vm.diagram.BackgroundUri = vm.BgUri;
            vm.diagram.BgWidth = vm.BgWidth;
            vm.diagram.BgHeight = vm.BgHeight;
            vm.diagram.BgXOffset = vm.BgXOffset;
            vm.diagram.BgYOffset = vm.BgYOffset;
            var mw = (MainWindow)Application.Current.MainWindow;
            mw.currdata.HasUnsavedData = true;
            mw.CurrentEditor?.DiagramEditorZoomBox.EditorCanvas?.InvalidateVisual();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
