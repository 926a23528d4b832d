/*
 * Lists the AOS attributes of the main window's current diagram. The constructor sets an
 * ArchListModel as data context, then walks the diagram's items. It keeps only DiagramAOSViewModel
 * items whose IdDev is zero or more and binds the resulting collection to ArchDataGrid.
 */
using KIWIMonitor.Models;
using KIWIMonitor.SCADAElements;
using KIWIMonitor.ViewModels;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using DataGrid = System.Windows.Controls.DataGrid;

namespace KIWIMonitor.Dialogs
{
    public partial class ArchListWindow : Window
    {
        public ArchListWindow()
        {
            
            InitializeComponent();
            DataContext = new ArchListModel();



            ObservableCollection<AOS> aosCollection = new ObservableCollection<AOS>();


            foreach (DiagramItemViewModelBase item in ((MainWindow)Application.Current.MainWindow).CurrentDiagram.Items)
            {
                if (item is DiagramAOSViewModel)
                {
                    DiagramAOSViewModel aos = (DiagramAOSViewModel)item;

                    // An item with IdDev of -1 is skipped; an item with 0 is listed.
                    if (((AOS)aos.Attributes).IdDev >= 0)
                    {
                        aosCollection.Add(aos.Attributes as AOS);
                    }
                }
            }

            ArchDataGrid.ItemsSource = aosCollection;
        }
    }
}
