/*
 * Hosts the device property window: its six command properties give the XAML the add and remove
 * actions for the range, signal and TU lists, and the constructor fills the signature, port and
 * facility pickers.
 */
using System.Windows;
using System.Windows.Input;
using KIWIMonitor.Helpers;
using KIWIMonitor.ViewModels;

namespace KIWIMonitor.Dialogs
{
    /// <summary>
    /// Плавающее окно свойств устройства; DataContext - DeviceItem. Списки диапазонов, сигналов и
    /// команд ТУ правятся командами Helpers.CommandAdd*/CommandRemove* (параметр - ListView).
    /// </summary>
    public partial class ElementPropertiesDialog : Window
    {
        public ICommand AddDiapCommand { get; } = new CommandAddDiapItem();
        public ICommand RemoveDiapCommand { get; } = new CommandRemoveDiapItem();
        public ICommand AddSignCommand { get; } = new CommandAddManualSignItem();
        public ICommand RemoveSignCommand { get; } = new CommandRemoveManualSignItem();
        public ICommand AddTUCommand { get; } = new CommandAddManualTUItem();
        public ICommand RemoveTUCommand { get; } = new CommandRemoveManualTUItem();

        public ElementPropertiesDialog()
        {
            InitializeComponent();
            // The pickers share static collections of DevicesViewModel, so every open dialog shows
            // the same lists and sees changes made to them.
            SignatureBox.ItemsSource = DevicesViewModel.SignatureCollection;
            PortBox.ItemsSource = DevicesViewModel.PortsCollection;
            FacilityBox.ItemsSource = DevicesViewModel.FacilityCollection;
        }
    }
}
