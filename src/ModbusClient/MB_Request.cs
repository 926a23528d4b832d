/*
 * Names request kinds as integers. Each ReadStatus member's value is the hex number in its name;
 * for example, 0x01C0 gives 448.
 */
namespace KIWIMonitor.ModbusClient
{
	public enum MB_Request
	{
		dReadTypeBlock = 0,
		dM7GetInfo = 231,
		dM7GetModbusConfig1 = 244,
		dM7GetModbusConfig2 = 245,
		/// <summary>
		/// Shares value 0 with dReadTypeBlock, so converting 0 back to a name may give either, and
		/// one switch statement cannot use both as case labels.
		/// </summary>
		dM7ReadStatus0x0000 = 0,
		dM7ReadStatus0x0010 = 16,
		dM7ReadStatus0x0080 = 128,
		dM7ReadStatus0x0100 = 256,
		dM7ReadStatus0x0160 = 352,
		dM7ReadStatus0x01C0 = 448,
		dM7ReadStatus0x0220 = 544,
		dM7ReadStatus0x0280 = 640,
		dM7ReadStatus0x0390 = 912,
		dM7ReadStatus0x0800 = 2048,
		dM7ReadStatus0x0860 = 2144,
		dM7ReadStatus0x08C0 = 2240,
		dM7ReadStatus0x0920 = 2336,
		dM7ReadStatus0x0980 = 2432,
		dM7ReadStatus0x09E0 = 2528,
		dM7ReadStatus0xBF00 = 48896,
		dM7ReadStatus0xBEF4 = 48884,
		dM7ReadStatus0xBF0B = 48907,
		dM7ReadStatus0xC318 = 49944,
		dM7ReadStatus0xC30D = 49933,
		dM7ReadStatus0xC301 = 49921
	}
}
