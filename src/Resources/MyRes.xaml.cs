/*
 * Click handlers for buttons inside templates in this resource dictionary. Each handler reads the
 * DataContext of the clicked element and casts it to the view model or element type it expects.
 * Most handlers reset one identifier on that object, using an empty string for diagram ids and -1
 * for device ids. The port refresh handler instead searches the static
 * DevicesViewModel.PortsCollection for the device's port and passes both to
 * MainWindow.TestWebPort.
 */
using KIWIMonitor.StationElements;
using KIWIMonitor.ViewModels;
using System.Windows;

namespace KIWIMonitor.Resources
{
    public partial class MyRes 
    {
        public MyRes()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// Picks the port whose Group equals the device's PortId. The loop never breaks, so when
        /// several ports match, the last one in PortsCollection is used. When none matches,
        /// TestWebPort is not called.
        /// </summary>
        public void BtnRefreshFacThOnPortClick(object sender, RoutedEventArgs e)
        {
            // The clicked button's DataContext must be a DeviceItem; any other context makes
            // currentDevice null here.
            DeviceItem currentDevice = (sender as FrameworkElement).DataContext as DeviceItem;
            PortItem item = null;
            foreach (PortItem port in DevicesViewModel.PortsCollection)
                if (port.Group == currentDevice.PortId)
                    item = port;
            if (item != null)
                MainWindow.TestWebPort(item, currentDevice, true);
        }

        /// <summary>
        /// Clears the device's DiagId by assigning an empty string, not null.
        /// </summary>
        public void BtnDeleteDiapClick(object sender, RoutedEventArgs e)
        {
            DeviceItem currentDevice = (sender as FrameworkElement).DataContext as DeviceItem;
            currentDevice.DiagId = "";
        }

        //SCADA Device control buttons
        #region SCADADeviceControlButtons

        public void BtnDeleteDevIdClick(object sender, RoutedEventArgs e)
        {
            // Each type test below runs on its own, and every listed type gets the same reset of
            // IdDev to -1. An element whose type is not listed keeps its IdDev unchanged. The TU
            // button handler further down uses the same -1 value.
            SCADAElements.SCADAElement scadaElement = (sender as FrameworkElement).DataContext as SCADAElements.SCADAElement;
            if (scadaElement is SCADAElements.SOPTAB)
                (scadaElement as SCADAElements.SOPTAB).IdDev = -1;

            if (scadaElement is SCADAElements.SOPTLaurel)
                (scadaElement as SCADAElements.SOPTLaurel).IdDev = -1;

            if (scadaElement is SCADAElements.SOPTBreaker)
                (scadaElement as SCADAElements.SOPTBreaker).IdDev = -1;

            if (scadaElement is SCADAElements.SOPTCircuitBreaker)
                (scadaElement as SCADAElements.SOPTCircuitBreaker).IdDev = -1;

            if (scadaElement is SCADAElements.SOPTContactor)
                (scadaElement as SCADAElements.SOPTContactor).IdDev = -1;

            if (scadaElement is SCADAElements.SOPTFuze)
                (scadaElement as SCADAElements.SOPTFuze).IdDev = -1;

            if (scadaElement is SCADAElements.Separator)
                (scadaElement as SCADAElements.Separator).IdDev = -1;

            if (scadaElement is SCADAElements.AOS)
                (scadaElement as SCADAElements.AOS).IdDev = -1;

            if (scadaElement is SCADAElements.BOS)
                (scadaElement as SCADAElements.BOS).IdDev = -1;

            if (scadaElement is SCADAElements.DeviceSwitch2TN)
                (scadaElement as SCADAElements.DeviceSwitch2TN).IdDev = -1;

            if (scadaElement is SCADAElements.DeviceSwitch4TN)
                (scadaElement as SCADAElements.DeviceSwitch4TN).IdDev = -1;

            if (scadaElement is SCADAElements.DeviceSwitchOZT)
                (scadaElement as SCADAElements.DeviceSwitchOZT).IdDev = -1;

            if (scadaElement is SCADAElements.DeviceSwitchTN)
                (scadaElement as SCADAElements.DeviceSwitchTN).IdDev = -1;

            if (scadaElement is SCADAElements.DeviceSwitchUZT)
                (scadaElement as SCADAElements.DeviceSwitchUZT).IdDev = -1;

            if (scadaElement is SCADAElements.DeviceSwitchVV)
                (scadaElement as SCADAElements.DeviceSwitchVV).IdDev = -1;

            if (scadaElement is SCADAElements.DeviceSwitchVVDynamicTruck)
                (scadaElement as SCADAElements.DeviceSwitchVVDynamicTruck).IdDev = -1;

            if (scadaElement is SCADAElements.DeviceSwitchVVt)
                (scadaElement as SCADAElements.DeviceSwitchVVt).IdDev = -1;

            if (scadaElement is SCADAElements.PowerArrow)
                (scadaElement as SCADAElements.PowerArrow).IdDev = -1;

            if (scadaElement is SCADAElements.Disconnector)
                (scadaElement as SCADAElements.Disconnector).IdDev = -1;

            if (scadaElement is SCADAElements.Knife)
                (scadaElement as SCADAElements.Knife).IdDev = -1;

            if (scadaElement is SCADAElements.MonitorDeviceSwitch)
                (scadaElement as SCADAElements.MonitorDeviceSwitch).IdDev = -1;
        }

        #endregion

        #region ElementButtons

        /// <summary>
        /// Uses the same clearing pattern as BtnDeleteDiapClick, here on the shape attributes view
        /// model's IdDiagram.
        /// </summary>
        public void BtnDeleteDiagramIdClick(object sender, RoutedEventArgs e)
        {
            ViewModels.ShapeAttributesViewModel shapeAttributesViewModel = (sender as FrameworkElement).DataContext as ViewModels.ShapeAttributesViewModel;
            shapeAttributesViewModel.IdDiagram = "";
        }
        /// <summary>
        /// Resets the TU button's IdDev to -1, the same value the SCADA element handler above
        /// assigns.
        /// </summary>
        public void BtnDeleteDevIdTUButtonClick(object sender, RoutedEventArgs e)
        {
            ViewModels.TUButtonAttributesViewModel tUButtonAttributesViewModel = (sender as FrameworkElement).DataContext as ViewModels.TUButtonAttributesViewModel;
            tUButtonAttributesViewModel.IdDev = -1;
        }
        #endregion
    }
}
