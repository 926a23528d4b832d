/*
 * Holds one polling port: its settings loaded from XML, the runtime handles used for exchange, and
 * status text shown in the UI. The constructor reads each setting with a fallback default and
 * creates a serial port only for RTU. Every property setter goes through Set, which raises
 * PropertyChanged only when the value actually changes.
 */
using System.ComponentModel;
using System.IO.Ports;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using KIWIMonitor.Models;

namespace KIWIMonitor.StationElements
{
    /// <summary>
    /// Порт опроса: RTU (COM-порт), TCP (Modbus TCP, с запасным адресом) или WEB (облако AGAVE).
    /// Устройства порта: DeviceItem.PortId == Group.
    /// </summary>
    public class PortItem : INotifyPropertyChanged
    {
        /// <summary>
        /// This stays null unless the protocol is RTU, so code that uses it must check the protocol
        /// first.
        /// </summary>
        public SerialPort serialport;
        public TcpClient client;
        public NetworkStream stream;
        public string logURL;
        public int logPort;
        public Exchange exchange;
        /// <summary>
        /// These are the login result whose keys SendRequestAgave adds to cloud requests, and it is
        /// null until login succeeds.
        /// </summary>
        public ResponseJson_authorizationPsw resultAuthorizationPsw;

        /// <summary>
        /// Читает атрибуты, которые пишет ProjectViewModel.SaveDevice.
        /// </summary>
        public PortItem(XElement e)
        {
            // A missing attribute gives an empty string, and a missing or non-numeric number takes
            // the given default. For example, BaudRate="abc" becomes 9600.
            protocol = Str(e, "Protocol");
            group = Int(e, "Group", 0);
            port = Str(e, "Port");
            baudRate = Int(e, "BaudRate", 9600);
            check = Int(e, "Check", 0);
            stopBits = Int(e, "StopBits", 1);
            scanRate = Int(e, "ScanRate", 1000);
            url = Str(e, "URL");
            urlExt = Str(e, "URLExt");
            login = Str(e, "Login");
            password = Str(e, "Password");
            tcpPort = Int(e, "TCPPort", 502);
            tcpPortExt = Int(e, "TCPPortExt", 502);
            // TryParse leaves isTCPExt false when the attribute is missing or is not "true" or
            // "false".
            bool.TryParse((string)e.Attribute("IsTCPExt"), out isTCPExt);
            // The log address starts as the primary URL and TCP port.
            logURL = url;
            logPort = tcpPort;
            if (IsRTU) serialport = new SerialPort();
        }

        private static string Str(XElement e, string name)
        {
            // The string cast of a missing attribute is null, which becomes "".
            return (string)e.Attribute(name) ?? "";
        }

        private static int Int(XElement e, string name, int def)
        {
            return int.TryParse((string)e.Attribute(name), out int v) ? v : def;
        }

        /// <summary>
        /// Only the connection status starts as an empty string; the other strings are set by the
        /// constructor.
        /// </summary>
        private string protocol, port, url, urlExt, login, password, portConnectionStatus = "";
        private string tmpLogin, tmpPassword, tmpURL, tmpURLExt, tmpPort, tmpPortExt;
        private int group, baudRate, check, stopBits, scanRate, tcpPort, tcpPortExt;
        private bool isTCPExt, isChanging, openState, openStateExchange;

        /// <summary>"RTU", "TCP" или "WEB".</summary>
        public string Protocol { get => protocol; set => Set(ref protocol, value); }
        /// <summary>
        /// The comparison is exact and case-sensitive, so any other protocol text makes all three
        /// flags false.
        /// </summary>
        public bool IsRTU => protocol == "RTU";
        public bool IsTCP => protocol == "TCP";
        public bool IsWEB => protocol == "WEB";

        public int Group { get => group; set => Set(ref group, value); }
        /// <summary>Имя COM-порта.</summary>
        public string Port { get => port; set => Set(ref port, value); }
        public int BaudRate { get => baudRate; set => Set(ref baudRate, value); }
        /// <summary>Чётность: 0 нет, 1 чёт, 2 нечёт.</summary>
        public int Check { get => check; set => Set(ref check, value); }
        public int StopBits { get => stopBits; set => Set(ref stopBits, value); }
        /// <summary>Пауза между циклами опроса, мс.</summary>
        public int ScanRate { get => scanRate; set => Set(ref scanRate, value); }

        public string URL { get => url; set => Set(ref url, value); }
        public string URLExt { get => urlExt; set => Set(ref urlExt, value); }
        public int TCPPort { get => tcpPort; set => Set(ref tcpPort, value); }
        public int TCPPortExt { get => tcpPortExt; set => Set(ref tcpPortExt, value); }
        public bool IsTCPExt { get => isTCPExt; set => Set(ref isTCPExt, value); }
        public string Login { get => login; set => Set(ref login, value); }
        public string Password { get => password; set => Set(ref password, value); }

        /// <summary>Правка порта: значения до применения.</summary>
        public bool IsChanging { get => isChanging; set => Set(ref isChanging, value); }
        public string TmpLogin { get => tmpLogin; set => Set(ref tmpLogin, value); }
        public string TmpPassword { get => tmpPassword; set => Set(ref tmpPassword, value); }
        public string TmpURL { get => tmpURL; set => Set(ref tmpURL, value); }
        public string TmpURLExt { get => tmpURLExt; set => Set(ref tmpURLExt, value); }
        public string TmpPort { get => tmpPort; set => Set(ref tmpPort, value); }
        public string TmpPortExt { get => tmpPortExt; set => Set(ref tmpPortExt, value); }

        /// <summary>Порт открыт (для показа).</summary>
        public bool OpenState { get => openState; set => Set(ref openState, value); }
        /// <summary>Обмен по порту идёт.</summary>
        public bool OpenStateExchange { get => openStateExchange; set => Set(ref openStateExchange, value); }
        public string PortConnectionStatus { get => portConnectionStatus; set => Set(ref portConnectionStatus, value); }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Equals boxes value types, and CallerMemberName supplies the property name, so each
        /// setter needs no name argument.
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (Equals(field, value)) return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
