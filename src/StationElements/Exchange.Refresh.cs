/*
 * Copies the polled registers of one device into the diagram elements bound to it, on the UI
 * thread. For each SCADA element whose attributes belong to the device, RefreshItemsData picks a
 * case by attribute type. It marks the element disconnected, or reads bits with Bit and numbers
 * with ReadValue from dev.regdatar. ReadValue chooses how many registers to read and in which byte
 * and word order from the register type index, and Float reinterprets the assembled 32 bits as a
 * single-precision value.
 */
using System;
using System.Linq;
using System.Windows;
using KIWIMonitor.SCADAElements;
using KIWIMonitor.StationElements;
using KIWIMonitor.ViewModels;

namespace KIWIMonitor
{
    public partial class Exchange
    {
        /// <summary>
        /// Обновляет элементы схемы, привязанные к устройству (по IdDev), из его регистров
        /// dev.regdatar. Пока устройство не на связи, элементы показываются отключёнными.
        /// </summary>
        public static void RefreshItemsData(DiagramViewModel diag, DeviceItem dev)
        {
            // Invoke is synchronous, so the polling thread that calls this waits until every
            // element of the diagram has been updated.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // The loop runs over a copy of the SCADA items, so it does not enumerate
                // diag.Items directly while the updates run.
                foreach (DiagramSCADAElementViewModel item in diag.Items.OfType<DiagramSCADAElementViewModel>().ToList())
                {
                    // Each case has a when guard, so an element of a matching type that is bound
                    // to another device takes no case and is left untouched.
                    switch (item.Attributes)
                    {
                        case SOPTAB ab when ab.IdDev == dev.IdDev:
                            // The redraw call runs in both branches, so a lost link also changes
                            // how the element is drawn, not only the Connected flag.
                            if (dev.Connected) ab.UpdateData(dev, item); else ab.Connected = false;
                            ab.UpdateAB();
                            break;
                        case SOPTBreaker br when br.IdDev == dev.IdDev:
                            if (dev.Connected) br.UpdateData(dev, item); else br.Connected = false;
                            br.UpdateBreaker();
                            break;
                        case SOPTCircuitBreaker cb when cb.IdDev == dev.IdDev:
                            if (dev.Connected) cb.UpdateData(dev, item); else cb.Connected = false;
                            cb.UpdateCircuitBreaker();
                            break;
                        case SOPTContactor ct when ct.IdDev == dev.IdDev:
                            if (dev.Connected) ct.UpdateData(dev, item); else ct.Connected = false;
                            ct.UpdateContactor();
                            break;
                        case SOPTFuze fz when fz.IdDev == dev.IdDev:
                            if (dev.Connected) fz.UpdateData(dev, item); else fz.Connected = false;
                            fz.UpdateFuze();
                            break;
                        case SOPTLaurel lr when lr.IdDev == dev.IdDev:
                            // Unlike the other SOPT cases, no redraw call follows for this type.
                            if (dev.Connected) lr.UpdateData(dev, item); else lr.Connected = false;
                            break;
                        case MonitorDeviceSwitch sw when sw.IdDev == dev.IdDev:
                            // Connected is copied whether it is true or false. When it turns
                            // false, the values stay as last read.
                            sw.Connected = dev.Connected;
                            if (!dev.Connected) break;
                            // Only the signals whose source type equals 2 are read from registers.
                            // Any other source type leaves RPO or RPV as it is.
                            if (sw.SourceTypeRPO == 2) sw.RPO = Bit(dev, sw.AddrModbusRPO, sw.BitModbusRPO);
                            if (sw.SourceTypeRPV == 2) sw.RPV = Bit(dev, sw.AddrModbusRPV, sw.BitModbusRPV);
                            if (sw is DeviceSwitchVVDynamicTruck truck)
                            {
                                if (truck.SourceTypeWork == 2) truck.Work = Bit(dev, truck.AddrModbusWork, truck.BitModbusWork);
                                if (truck.SourceTypeControl == 2) truck.Control = Bit(dev, truck.AddrModbusControl, truck.BitModbusControl);
                            }
                            if (sw is PowerArrow arrow)
                                arrow.Backward = Bit(dev, arrow.AddrModbusRNMb, arrow.BitModbusRNMb);
                            break;
                        case AOS aos when aos.IdDev == dev.IdDev:
                            aos.Connected = dev.Connected;
                            if (!dev.Connected) break;
                            double? raw = ReadValue(dev, aos.AddrModbus, aos.RegTypeIndex);
                            // An address whose registers fall outside regdatar leaves the previous
                            // Value and ValueStr in place.
                            if (raw == null) break;
                            // Example: raw 1234, Multiplier 1, Devisor 10 gives 123.4. A Devisor
                            // of 0 is treated as 1, so the raw value is only multiplied.
                            aos.Value = raw.Value * aos.Multiplier / (aos.Devisor == 0 ? 1 : aos.Devisor);
                            // The text follows FormatStr and the current culture. For example,
                            // "0.0" turns 123.4 into "123.4", or "123,4" with a comma separator.
                            aos.ValueStr = aos.Value.ToString(aos.FormatStr);
                            break;
                        case BOS bos when bos.IdDev == dev.IdDev:
                            bos.Connected = dev.Connected;
                            if (dev.Connected) bos.Value = Bit(dev, bos.AddrModbus, bos.BitModbus);
                            break;
                    }
                }
            }));
        }

        /// <summary>
        /// Returns false for an address outside regdatar instead of throwing. Example:
        /// regdatar[addr] = 0x0005 and bit 2 give (5 &gt;&gt; 2) &amp; 1 = 1, so the result is
        /// true.
        /// </summary>
        private static bool Bit(DeviceItem dev, int addr, int bit)
        {
            if (addr < 0 || addr >= dev.regdatar.Length) return false;
            return ((dev.regdatar[addr] >> bit) & 1) == 1;
        }

        /// <summary>
        /// Reads the register(s) at addr as the type of RegTypes.ListRegTypes[regTypeIndex]
        /// (A-B-C-D: the first register holds the high word, high byte first). Null when the
        /// registers lie outside regdatar.
        /// </summary>
        private static double? ReadValue(DeviceItem dev, int addr, int regTypeIndex)
        {
            // Index 0 takes one register, index 3 takes four, and every other index takes two.
            int count = regTypeIndex == 0 ? 1 : regTypeIndex == 3 ? 4 : 2;
            // The whole span addr .. addr + count - 1 must lie inside regdatar. For example, a
            // two-register type at the last index returns null.
            if (addr < 0 || addr + count > dev.regdatar.Length) return null;
            ushort r0 = dev.regdatar[addr];
            // The second register is read only for multi-register types, so a one-register value
            // at the last index stays in range.
            ushort r1 = count > 1 ? dev.regdatar[addr + 1] : (ushort)0;
            switch (regTypeIndex)
            {
                // Reads a signed 16-bit value: 0xFFFF gives -1.
                case 0: return (short)r0;
                // Reads a signed 32-bit value with the first register as the high word: r0 =
                // 0x0001 and r1 = 0x0002 give 65538.
                case 1: return (int)((uint)r0 << 16 | r1);
                case 3:
                    ulong u = 0;
                    // Each pass shifts in the next register, so the first register ends up as the
                    // most significant word. The cast to long makes a set top bit negative.
                    for (int i = 0; i < 4; i++) u = u << 16 | dev.regdatar[addr + i];
                    return (long)u;
                // Indices 4 to 6 rearrange the same two registers before the reinterpretation. Any
                // index not listed, such as 2, falls through to the default A-B-C-D order.
                case 4: return Float((uint)r1 << 16 | r0);                                  // C-D-A-B
                case 5: return Float((uint)Swap(r1) << 16 | Swap(r0));                      // D-C-B-A
                case 6: return Float((uint)Swap(r0) << 16 | Swap(r1));                      // B-A-D-C
                default: return Float((uint)r0 << 16 | r1);                                 // A-B-C-D
            }
        }

        /// <summary>
        /// Swaps the two bytes of a register: 0x1234 becomes 0x3412.
        /// </summary>
        private static ushort Swap(ushort r) => (ushort)(r << 8 | r >> 8);

        /// <summary>
        /// GetBytes and ToSingle use the same machine byte order, so the bit pattern survives
        /// unchanged. For example, 0x3F800000 gives 1.0.
        /// </summary>
        private static double Float(uint bits) => BitConverter.ToSingle(BitConverter.GetBytes(bits), 0);
    }
}
