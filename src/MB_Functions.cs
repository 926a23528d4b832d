/*
 * Names Modbus function codes. Each value equals the protocol's function-code number, 0 marks no
 * function, and 65 lies in the Modbus user-defined function range.
 */
namespace KIWIMonitor
{
	//***********************************************************************************************
	// Enum:	MB_Functions
	//***********************************************************************************************
	public enum MB_Functions
	{
		MB_NOT_A_FUNCTION = 0,
		MB_READ_COILS = 1,
		MB_READ_DISCRETE_INPUTS = 2,
		MB_READ_HOLDING_REGISTERS = 3,
		MB_READ_INPUT_REGISTERS = 4,
		MB_WRITE_SINGLE_COIL = 5,
		MB_WRITE_SINGLE_REGISTER = 6,
		MB_WRITE_MULTIPLE_REGISTERS = 16,
		MB_USER_FUNCTION_65 = 65
	}
}
