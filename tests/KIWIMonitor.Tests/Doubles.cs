// Minimal doubles of the WPF-bound classes that the linked communication files name
// (Modbus.cs, ModbusClient.cs, PortItem.cs): just the members those files touch.
namespace KIWIMonitor
{
    public partial class MainWindow
    {
        public static string ByteArrayToString(byte[] array) => System.BitConverter.ToString(array);
    }

    public partial class Exchange
    {
        public static ModbusClient.ModbusClient modbusClient;
    }
}

namespace KIWIMonitor.StationElements
{
    public class DeviceItem
    {
        public bool flagCommunicationFault;
        public PortItem portref;
        public int ModbusAddr = 1;
        public string DeviceNameString = "";
        public bool IsTCP { get; set; }
    }
}
