/*
 * Shows archived journal records for a time period through an ArchViewWindowViewModel passed in by
 * the caller. The constructor binds that view model, marks it as present, loads its data and binds
 * the scheme tree and data grid; closing the window clears the mark. The date pickers set
 * MinTimestamp and MaxTimestamp in Unix seconds. Once Window_Loaded has set IsLoaded, a date
 * change re-reads the journal from the main window's db and refilters the grid. Channel and group
 * check boxes drive the metrics' IsCheckedVisible flags and redraw the plot. Export writes every
 * record not marked IsFiltered to a semicolon-separated file.
 */
using System.Windows;

using Microsoft.Win32;

using System.IO;
using KIWIMonitor.ViewModels;

using System.Collections.ObjectModel;

using System.ComponentModel;

using System.Windows.Controls;
using System.Windows.Data;

using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;

using System.Text;


using System.Windows.Media;

using KIWIMonitor.Models;
using KIWIMonitor.Utility;
using DataGrid = System.Windows.Controls.DataGrid;

namespace KIWIMonitor.Dialogs
{
    public partial class ArchViewWindow : Window
    {
        /// <summary>
        /// A named node that holds child nodes of its own type, so it can describe a tree of any
        /// depth.
        /// </summary>
        public class NodeField
        {
            public string Name { get; set; }
            public ObservableCollection<NodeField> Nodes { get; set; }
        }

        /// <summary>
        /// The view model from the constructor, shared by all handlers; the grid buttons read it
        /// through DataContext instead, which points to the same object until closing sets
        /// DataContext to null.
        /// </summary>
        private ArchViewWindowViewModel vm;

        private ICollectionView defaultView;

        /// <summary>
        /// Sets DataContext to null as closing starts, so bindings stop reading the view model
        /// before the window goes away.
        /// </summary>
        void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            DataContext = null;
        }

        private void MainWindow_Closed(object sender, System.EventArgs e)
        {
            // Tells the view model this window no longer shows it; the constructor set the flag to
            // true.
            vm.isViewPresent = false;
            DataContext = null;
        }

        /// <summary>
        /// This field hides the inherited FrameworkElement.IsLoaded. It turns true only in
        /// Window_Loaded, and the date handlers check it so they skip the reload while dates are
        /// first set.
        /// </summary>
        public bool IsLoaded = false;

        public ArchViewWindow(ArchViewWindowViewModel _vm)
        {

            IsLoaded = false;

            InitializeComponent();
            vm = _vm;

            DataContext = vm;

            vm.isViewPresent = true;

            Title = "Просмотр архива";

            // Data is loaded before the tree and grid are bound, so the collections bound below
            // already hold it.
            vm.UpdateData();

            tvMetrics.ItemsSource = vm.schemes;

            ArchDataViewGrid.ItemsSource = vm.metrics;
            // The grid ends up bound to vm.dataView; FilterChanels later replaces this with a
            // filtered view of vm.jrs.
            ArchDataViewGrid.ItemsSource = vm.dataView;
        }

        private void BtnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // Full reload and redraw, then the grid is rebound to vm.dataView, dropping any
            // filtered view set by FilterChanels.
            vm.UpdateData();
            vm.RefreshPlot();
            ArchDataViewGrid.ItemsSource = vm.dataView;
        }

        private void BtnUpdateValue_Click(object sender, RoutedEventArgs e)
        {
            UpdateValueOnly();
        }

        /// <summary>
        /// Re-reads the journal between MinTimestamp and MaxTimestamp into vm.ds and redraws the
        /// plot. A MySqlException is shown in a message box, and the grid is refiltered either way.
        /// Other exceptions propagate to the caller.
        /// </summary>
        public void UpdateValueOnly()
        {
            var core = ((MainWindow)Application.Current.MainWindow).db;

            try
            {
                vm.ds = core.getJournal(vm.MinTimestamp, vm.MaxTimestamp);
                vm.RefreshPlot();
            }
            catch (MySql.Data.MySqlClient.MySqlException MySqlExc)
            {

                MessageBox.Show(MySqlExc.ToString());
            }
            finally
            {

            }

            FilterChanels();
        }

        public void FilterChanels()
        {
            // A new CollectionViewSource is built on each call. The filter therefore goes on a
            // separate view, and the default view of vm.jrs stays unfiltered.
            CollectionViewSource src = new CollectionViewSource();
            src.Source = vm.jrs;


            defaultView = CollectionViewSource.GetDefaultView(vm.jrs);

            ICollectionView view = src.View;
            // Records with IsFiltered true are hidden from the grid; they stay in vm.jrs.
            view.Filter = item => !((ArchViewWindowViewModel.JournalRecord)item).IsFiltered;

            ArchDataViewGrid.ItemsSource = view;
        }

        private void ChChanelEnable_Checked(object sender, RoutedEventArgs e)
        {
            // Unchecked and indeterminate both count as false; only a checked box gives true.
            bool chresult = false;

            if ((sender as CheckBox).IsChecked == true)
            {
                chresult = true;
            }

            ArchViewWindowViewModel.Metric metric = (sender as CheckBox).DataContext as ArchViewWindowViewModel.Metric;


            // The box's state goes to the child metrics of the bound metric, not to the metric
            // itself. A metric with no Metrics list only causes a redraw and refilter.
            if (metric.Metrics != null)
            {
                foreach (ArchViewWindowViewModel.Metric m in metric.Metrics)
                    m.IsCheckedVisible = chresult;
            }

            vm.RefreshPlot();

            FilterChanels();
        }

        /// <summary>
        /// Depth-first search. Each child is tested and, if it does not match, searched before its
        /// next sibling. For a ListViewItem holding a Border that holds a ContentPresenter, the
        /// Border fails the test and the ContentPresenter inside it is returned. Returns null when
        /// no descendant has the type.
        /// </summary>
        private childItem FindVisualChild<childItem>(DependencyObject obj)
where childItem : DependencyObject
        {
            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is childItem)
                    return (childItem)child;
                else
                {
                    childItem childOfChild = FindVisualChild<childItem>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }

        private void BtnMinimize_Click(object sender, RoutedEventArgs e)
        {

            foreach (ArchViewWindowViewModel.Metric metric in lbMetrics.Items)
            {

                var lbi = (ListViewItem)lbMetrics.ItemContainerGenerator.ContainerFromItem(metric);
                // Items without a generated container, such as rows scrolled out of a virtualized
                // list, are skipped here. The loop below still clears their IsCheckedVisible.
                if (lbi == null) continue;
                ContentPresenter myContentPresenter = FindVisualChild<ContentPresenter>(lbi);
                // The check box lives inside the item's data template, so it is looked up by its
                // template name within the found ContentPresenter.
                DataTemplate myDataTemplate = myContentPresenter.ContentTemplate;
                System.Windows.Controls.CheckBox myCheckBox = (System.Windows.Controls.CheckBox)myDataTemplate.FindName("ChChanelEnable", myContentPresenter);
                myCheckBox.IsChecked = false;
            }

            // Clears every metric in vm.metrics, including those without a visible check box,
            // before the plot is redrawn.
            foreach (ArchViewWindowViewModel.Metric metric in vm.metrics)
                metric.IsCheckedVisible = false;

            vm.RefreshPlot();
            // Re-assigning ItemsSource regenerates the list items from vm.metrics.
            lbMetrics.ItemsSource = vm.metrics;
        }

        private void BtnMaximize_Click(object sender, RoutedEventArgs e)
        {
            // Mirror of BtnMinimize_Click: ticks every realized channel box, then sets
            // IsCheckedVisible to true on all metrics and redraws.
            foreach (ArchViewWindowViewModel.Metric metric in lbMetrics.Items)
            {

                var lbi = (ListViewItem)lbMetrics.ItemContainerGenerator.ContainerFromItem(metric);
                if (lbi == null) continue;
                ContentPresenter myContentPresenter = FindVisualChild<ContentPresenter>(lbi);
                DataTemplate myDataTemplate = myContentPresenter.ContentTemplate;
                System.Windows.Controls.CheckBox myCheckBox = (System.Windows.Controls.CheckBox)myDataTemplate.FindName("ChChanelEnable", myContentPresenter);
                myCheckBox.IsChecked = true;
            }

            foreach (ArchViewWindowViewModel.Metric metric in vm.metrics)
                metric.IsCheckedVisible = true;

            vm.RefreshPlot();
            lbMetrics.ItemsSource = vm.metrics;
        }


        private void BtnSetMax_Click(object sender, RoutedEventArgs e)
        {

        }

        private void BtnSetMin_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// The chosen day starts the period; the reload is guarded by IsLoaded, so setting dates
        /// during start-up does not trigger it.
        /// </summary>
        private void DPStart_SelectedDateChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (DPStart.SelectedDate != null)
                vm.MinTimestamp = Utility.Helper.DateTimeToUnixTimeStamp(DPStart.SelectedDate.Value);
            // Before the window has loaded, only the timestamp changes; no query runs.
            if (IsLoaded) UpdateValueOnly();
        }

        /// <summary>
        /// The period ends with the chosen day, at the start of the next one.
        /// </summary>
        private void DPEnd_SelectedDateChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (DPEnd.SelectedDate != null)
                vm.MaxTimestamp = Utility.Helper.DateTimeToUnixTimeStamp(DPEnd.SelectedDate.Value.AddDays(1));
            if (IsLoaded) UpdateValueOnly();
        }

        /// <summary>
        /// Finds realized list items whose DeviceName equals the group box's content text and sets
        /// their channel check boxes to the group's state. It sets no IsCheckedVisible flags and
        /// does not redraw the plot itself.
        /// </summary>
        private void ChGroup_Checked(object sender, RoutedEventArgs e)
        {
            bool chresult = false;

            if ((sender as CheckBox).IsChecked == true)
            {
                chresult = true;
            }

            foreach (ArchViewWindowViewModel.Metric metric in lbMetrics.Items)
                if (metric.DeviceName == (sender as CheckBox).Content.ToString())
                {
                    var lbi = (ListViewItem)lbMetrics.ItemContainerGenerator.ContainerFromItem(metric);
                    if (lbi == null) continue;
                    ContentPresenter myContentPresenter = FindVisualChild<ContentPresenter>(lbi);
                    DataTemplate myDataTemplate = myContentPresenter.ContentTemplate;
                    System.Windows.Controls.CheckBox myCheckBox = (System.Windows.Controls.CheckBox)myDataTemplate.FindName("ChChanelEnable", myContentPresenter);
                    myCheckBox.IsChecked = chresult;
                }
        }

        private void BtnShowDatagrid_Click(object sender, RoutedEventArgs e)
        {
            ArchViewWindowViewModel vm = (ArchViewWindowViewModel)this.DataContext;
            // GridVisible is a view model flag; the grid's visibility follows it through a
            // binding.
            vm.GridVisible = true;
        }

        private void BtnHideDatagrid_Click(object sender, RoutedEventArgs e)
        {
            ArchViewWindowViewModel vm = (ArchViewWindowViewModel)this.DataContext;
            vm.GridVisible = false;
        }

        /// <summary>
        /// Writes a header row and then one row per record in vm.jrs order, skipping records with
        /// IsFiltered true. Fields are joined with "; ".
        /// </summary>
        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "Files (*.csv)|*.csv|All Files (*.*)|*.*";
            if (saveFileDialog.ShowDialog() == true)
            {
                // Opened in overwrite mode, so exporting to an existing file replaces its old
                // content. Text is encoded in code page 1251.
                StreamWriter myEx = new StreamWriter(saveFileDialog.FileName, false, Encoding.GetEncoding(1251));
                byte[] bom = { 0xEF, 0xBB, 0xBF };
                string br = "";

                int jrscount = 0;

                br = "";
                br += "Схема";
                br += "; Название устройства";
                br += "; Наименование величины";
                br += "; Значение";
                br += "; Дата/Время(unix)";
                br += "; Дата/Время";
                br += "; Причина записи";
                myEx.WriteLine(br);
                
                foreach (ArchViewWindowViewModel.JournalRecord jr in vm.jrs)
                {
                    if (!jr.IsFiltered)
                    {
                        br = "";
                        br += jr.sName;
                        br += "; " + jr.dName;
                        br += "; " + jr.mName;
                        br += "; " + jr.mValue.ToString();
                        br += "; " + jr.TimeStamp.ToString();
                        // The same timestamp is written twice: once as raw Unix seconds and once
                        // converted to a date and time.
                        br += "; " + ModbusConverter.FromUnixTimeSec((ulong)jr.TimeStamp).ToString();
                        Converters.ArchReasonIndexToString converter = new Converters.ArchReasonIndexToString();
                        // The reason index goes through the same converter the UI uses; a null
                        // result adds nothing after the separator.
                        br += "; " + converter.Convert(jr.Reason, null, null, null)?.ToString();
                        myEx.WriteLine(br);
                        jrscount++;
                    }
                }
                myEx.Close();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // From now on, date changes reload the journal.
            IsLoaded = true;
        }
    }
}
