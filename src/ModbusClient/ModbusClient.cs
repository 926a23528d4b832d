/*
 * Wraps one Modbus instance, created in the constructor, and most public methods pass their
 * arguments to it unchanged; OpenFileOsc only adds a conversion of the reply into FileInfomations.
 * SetHandlePort opens a serial port for that instance. The two access methods do not use the
 * instance. They send through Exchange.modbusClient, pick TCP or serial framing from dev.IsTCP,
 * read one 16-bit register value out of the reply bytes and judge it by the device's name string.
 */
using KIWIMonitor.Modbus;
using KIWIMonitor.StationElements;
using System.Collections.ObjectModel;
using System.IO.Ports;
using KIWIMonitor.Utility;

namespace KIWIMonitor.ModbusClient
{
    public class ModbusClient
    {
        /// <summary>
        /// Holds the address last passed to SetHandlePort, stored whether or not the port opened.
        /// </summary>
        uint AddrMb_;

        /// <summary>
        /// The single protocol instance behind every forwarding method; SetHandlePort gives it a
        /// serial port through SetSerial.
        /// </summary>
        Modbus.Modbus modbus_;

        public ModbusClient()
        {
            modbus_ = new KIWIMonitor.Modbus.Modbus();
        }

        /// <summary>
        /// Builds a new SerialPort that copies only the name and baud rate of port. It uses fixed
        /// settings of 8 data bits, no parity, one stop bit and 500 ms read and write timeouts, so
        /// any other settings of the passed port are not carried over.
        /// </summary>
        public void SetHandlePort(System.IO.Ports.SerialPort port, uint addrMb)
        {
            SerialPort serial = null;
            serial = new SerialPort(port.PortName, port.BaudRate, Parity.None, 8, StopBits.One);
            serial.WriteTimeout = 500;
            serial.ReadTimeout = 500;

            // OpenComPort takes the port by ref, so it may replace serial. SetSerial is called
            // only when the open reports success; after a failed open this method does not change
            // modbus_'s serial setting.
            if (modbus_.OpenComPort(ref serial, port.PortName, addrMb, port.BaudRate))
            {
                modbus_.SetSerial(serial);
            }
            // Stored even when the open failed.
            AddrMb_ = addrMb;
        }

        #region PublicMethods
        public byte[] GetOscCount(DeviceItem dev, PortItem port, uint addrMb)
        {
            return modbus_.GetOscCount(dev, port, addrMb);
        }

        public byte[] GetNOscInfo(DeviceItem dev, PortItem port, uint addrMb, short N)
        {
            return modbus_.GetNOscInfo(dev, port, addrMb, N);
        }

        public ObservableCollection<Osc> GetOscillsList(DeviceItem dev, PortItem port, uint addrMb, ushort count, ushort idxBaseOscil)
        {
            return modbus_.GetOscillsList(dev, port, addrMb, count, idxBaseOscil, false);
        }

        /// <summary>
        /// Reads holding register reg of dev and returns whether its value grants access for that
        /// device type; a null reply gives false.
        /// </summary>
        public bool GetAccessFromReg(DeviceItem dev, int reg)
        {
            int Res = -1;
            byte[] resArr = null;
            // Both senders are reached through Exchange.modbusClient rather than modbus_, and each
            // reads a count of 1 register at dev.ModbusAddr.
            if(dev.IsTCP) resArr = Exchange.modbusClient.SendRequestTCP(dev, dev.portref, (ushort)dev.ModbusAddr, Modbus.MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)reg, 1);
            else resArr = Exchange.modbusClient.SendRequest(dev, dev.portref, (ushort)dev.ModbusAddr, Modbus.MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)reg, 1);
            if (resArr == null)
            {
                return false;
            }
            else
            {
                // In a Modbus TCP reply the value starts at byte 9, after the 7-byte MBAP header,
                // the function code and the byte count. In an RTU reply it starts at byte 3, after
                // the address, function code and byte count.
                if (dev.IsTCP) Res = ModbusConverter.getInt16(resArr, 9);
                else Res = ModbusConverter.getInt16(resArr, 3);
                // The string switch is exact and case-sensitive. For the Ирис, Мелисса, ЛАЙМ-Плюс,
                // Алтей-01 and Кактус names a positive value grants access. For БЗП-01..03 any
                // value below 255 does, so 0 gives true and 255 gives false. Any other name
                // returns true whatever the value.
                switch (dev.DeviceNameString)
                {
                    case "Ирис-Ми":
                    case "Ирис-О":
                    case "Ирис-120":
                    case "Ирис-DIN":
                    case "Мелисса":
                        if (Res > 0) return true;
                        return false;
                    case "ЛАЙМ-Плюс":
                    case "Алтей-01":
                    case "Кактус":
                        if (Res > 0) return true;
                        return false;
                    case "БЗП-01":
                    case "БЗП-02":
                    case "БЗП-03":
                        if (Res < 255) return true;
                        return false;
                    default:
                        return true;
                }
            }

        }
        /// <summary>
        /// Writes 1 to the password register, over TCP or serial like GetAccessFromReg. The device
        /// echoes the write; its value follows the register address.
        /// </summary>
        public bool TrySetAccessToReg(DeviceItem dev, int reg)
        {
            int Res = -1;
            // Writes the single value 1, using the same TCP and serial senders as the read.
            ushort[] val = new ushort[] { 1 };
            byte[] resArr = null;
            if(dev.IsTCP) resArr = Exchange.modbusClient.SendRequestTCP(dev, dev.portref, (ushort)dev.ModbusAddr, Modbus.MB_Functions.MB_WRITE_SINGLE_REGISTER, (ushort)reg, 1, val);
            else resArr = Exchange.modbusClient.SendRequest(dev, dev.portref, (ushort)dev.ModbusAddr, Modbus.MB_Functions.MB_WRITE_SINGLE_REGISTER, (ushort)reg, 1, val);
            if (resArr == null)
            {
                return false;
            }
            else
            {
                // The echoed value follows the echoed 2-byte register address. That puts it at
                // byte 10 in TCP (MBAP header 7 bytes, then the function code and the address) and
                // at byte 4 in RTU.
                if (dev.IsTCP) Res = ModbusConverter.getInt16(resArr, 10);
                else Res = ModbusConverter.getInt16(resArr, 4);
                // Unlike GetAccessFromReg, the Ирис and Мелисса names have no case here and fall
                // to default, so any echo from them counts as success. ЛАЙМ-Плюс, Алтей-01 and
                // Кактус need a positive echo, and БЗП-01..03 need an echo below 255.
                switch (dev.DeviceNameString)
                {
                    case "ЛАЙМ-Плюс":
                    case "Алтей-01":
                    case "Кактус":
                        if (Res > 0) return true;
                        return false;
                    case "БЗП-01":
                    case "БЗП-02":
                    case "БЗП-03":
                        if (Res < 255) return true;
                        return false;
                    default:
                        return true;
                }

                
            }
        }

        public byte[] GetBlockFile(DeviceItem dev, PortItem port, uint addrMb, byte id, int offset, byte lengthData)
        {
            return modbus_.GetBlockFile(dev, port, addrMb, id, offset, lengthData);
        }
        #endregion

        public byte[] OpenFile(DeviceItem dev, PortItem port, uint addrMb, string path, byte typeOpen)
        {
            return modbus_.OpenFile(dev, port, addrMb, path, typeOpen);
        }

        /// <summary>
        /// Passes addrMM as the Modbus address and parses the raw reply into FileInfomations. A
        /// null reply gives null, so callers must check before use.
        /// </summary>
        public FileInfomations OpenFileOsc(DeviceItem dev, PortItem port, ushort addrMM, byte typeOpen, string pathFile)
        {
            var resArr = modbus_.OpenFile(dev, port, addrMM, pathFile, typeOpen);
            return resArr != null ? new FileInfomations(resArr) : null;
        }

        public byte[] CloseFile(DeviceItem dev, PortItem port, ushort addrMb, byte id)
        {
            return modbus_.CloseFile(dev, port, addrMb, id);
        }

        /// <summary>
        /// The Modbus address always comes from dev.ModbusAddr; this method takes no address
        /// parameter.
        /// </summary>
        public byte[] SendRequest_fun65(DeviceItem dev, PortItem port, Modbus.MB_Functions mB_Functions, ushort subFunction, int count, byte[] val = null)
        {
            return modbus_.SendRequest_fun65(dev, port, (uint)dev.ModbusAddr, mB_Functions, subFunction, count, val);
        }

        public byte[] SendRequest(DeviceItem dev, PortItem port, ushort addr, Modbus.MB_Functions mB_Functions, ushort addrMM, int count, ushort[] val = null, bool hasManualRequest = false, string manualRequest = "")
        {
            return modbus_.SendRequest(dev, port, addr, mB_Functions, addrMM, count, val, hasManualRequest, manualRequest);
        }

        public byte[] SendRequestManual(DeviceItem dev, PortItem port, ushort addr, string manualRequest)
        {
            return modbus_.SendRequestManual(dev, port, addr, manualRequest);
        }

        public byte[] SendRequestTCP(DeviceItem dev, PortItem port, ushort addr, Modbus.MB_Functions mB_Functions, ushort addrMM, int count, ushort[] val = null, bool hasManualRequest = false, string manualRequest = "")
        {
            return modbus_.SendRequestTCP(dev, port, addr, mB_Functions, addrMM, count, val, hasManualRequest, manualRequest);
        }

    }
}
