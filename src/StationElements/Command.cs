using System;

namespace KIWIMonitor.StationElements
{
    /// <summary>
    /// Команда ТУ: запись значения dataCommand в регистр addrCommand функцией funcCommand (перед ней,
    /// если HasPassw, - пароль в регистр addrPassw) или ручной запрос ManualRequest0/1 (hex-текст
    /// кадра). Свойства FuncCommand, DataCommand, AddrCommand, AddrPassw - hex-текст полей, в этом
    /// виде они сохраняются в проект и читаются обратно.
    /// </summary>
    public class Command
    {
        public byte funcCommand = 6;
        public ushort dataCommand;
        public ushort addrCommand;
        public ushort addrPassw;

        public string RequestName { get; set; } = "";
        public bool HasPassw { get; set; }
        public bool HasManualRequest0 { get; set; }
        public bool HasManualRequest1 { get; set; }
        public string ManualRequest0 { get; set; } = "";
        public string ManualRequest1 { get; set; } = "";

        public string FuncCommand
        {
            get => "0x" + funcCommand.ToString("X2");
            set => funcCommand = Convert.ToByte(value, 16);
        }

        public string DataCommand
        {
            get => "0x" + dataCommand.ToString("X4");
            set => dataCommand = Convert.ToUInt16(value, 16);
        }

        public string AddrCommand
        {
            get => "0x" + addrCommand.ToString("X4");
            set => addrCommand = Convert.ToUInt16(value, 16);
        }

        public string AddrPassw
        {
            get => "0x" + addrPassw.ToString("X4");
            set => addrPassw = Convert.ToUInt16(value, 16);
        }

        public Command()
        {
        }

        public Command(string requestName, int addr, int data, string deviceName)
        {
            RequestName = requestName;
            addrCommand = (ushort)addr;
            dataCommand = (ushort)data;
        }
    }
}
