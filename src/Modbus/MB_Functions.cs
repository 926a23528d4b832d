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
        MB_FC_READ_INPUT_REGISTER = 4,
        /// <summary>
        /// Zero is no valid Modbus code, so it marks an unset or unsupported function.
        /// </summary>
        MB_NOT_A_FUNCTION = 0,

        //****************************************
        // Modbus Read Coil Status:
        //  The coil functions, when enabled,
        //  allow the master to write and read
        //  data from the slave's discrete outputs
        // (or coils). There are three coil functions: 
        //  01 Read Coil Status
        //  05 Force Single Coil
        //  15 Force Multiple Coils
        // Coils are bits that can be set or reset
        // by the master. They are available in individual 
        // (1-bit) or multiple bit formats. Each individual 
        // bit can represent an on/off switch or a single 
        // digital output.
        //****************************************
        MB_READ_COILS = 1,

        //****************************************
        // Modbus Read Discrete Input Status:
        //  The Modbus functions, when enabled,
        //  allow the master to read data from 
        //  slave discrete inputs.
        //  There is one primary discrete input function:
        //  02 - Read Discrete Input Status
        //  which returns individual (1-bit) or multiple bit
        //  formats. A discrete input is a single bit that can
        //  report the state of an input (eg. close/open), 
        //  on/off swit status or a single digital input
        //****************************************
        MB_READ_DISCRETE_INPUTS = 2,

        //****************************************
        // Modbus Read Holding Registers:
        //  The register functions, when enabled,
        //  allow the master to write and read
        //  data to and from slave plc memory areas.
        //  Register functions include:
        //  03 Read Holding Registers
        //****************************************
        MB_READ_HOLDING_REGISTERS = 3,

        //****************************************
        // Modbus Read Input Registers:
        //  The register functions, when enabled,
        //  allow the master to write and read
        //  data to and from slave plc memory areas.
        //****************************************
        MB_READ_INPUT_REGISTERS = 4,

        //****************************************
        // Modbus Write Single Coil:
        //  This Modbus function allows the master to
        //  write a single output bit. It has a decimal
        //  function code of 05 and a hexadecimal 
        //  function code of 0x05.
        //****************************************
        MB_WRITE_SINGLE_COIL = 5,

        //****************************************
        // Modbus Write Single Register:
        //  This Modbus function allows the master to
        //  write a single 16-bit register. Function code
        //  06.
        //****************************************
        MB_WRITE_SINGLE_REGISTER = 6,

        //****************************************
        // Modbus Write Multiple Register:
        //  This Modbus function allows the master to
        //  writes a block of contiguous registers in the
        //  slave. Unused high-order bits must be set to
        //  zero. Function code 16.
        //****************************************
        MB_WRITE_MULTIPLE_REGISTERS = 16,

        //****************************************
        // Modbus Function 65:
        //  Special upload/download format for
        //  the Diris A40 and A41 power meters.
        //****************************************
        MB_USER_FUNCTION_65 = 65
    }

}
