/*
 * Code-behind for a user control that only loads its XAML markup.
 */
using System.Windows.Controls;

namespace KIWIMonitor.Controls
{
    public partial class PastePreview : UserControl
    {
        public PastePreview()
        {
            InitializeComponent();
        }
    }
}
