using System.Windows;
using System.IO.Ports;

namespace KIWIMonitor.Modbus
{
    //
    // Summary:
    //     Modbus Функции

    public enum MB_Functions
    {
        //
        // Summary:
        //     Read(0x01) or write(0x05) physical discrete outputs using the Modbus function
        //     code 1 (read coils).
        MB_FC_READ_COILS = 1,
        //
        // Summary:
        //     Read physical discrete inputs using the Modbus function code 2 (read discrete input).
        MB_FC_READ_DISCRETE_INPUT = 2,
        //
        // Summary:
        //     Holding registers:Read(0x03)or write(0x06) physical discrete outputs using the
        //     Modbus function code 3 (read input registers) using for read AND write.
        MB_FC_READ_REGISTERS = 3,
        //
        // Summary:
        //     Input registers. Read physical discrete inputs using the Modbus function code
        //     4 (read input register) only FOR read. Writting is forbidden
        MB_FC_READ_INPUT_REGISTER = 4
    }

}
