/*
 * Writes an oscillogram as a COMTRADE file pair: a text .cfg describing channels, rates and times,
 * then an ASCII .dat with one line per record. Each channel's signal id from signalIdList indexes
 * one of two static name tables. Analog channels come first and digital ones after, with sId
 * running across both groups, so signalIdList and signalK share one combined index. The bytes in
 * slices are cut into fixed-size records; analog values are written raw, and each channel's scale
 * factor goes into the .cfg.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using System.IO;
using KIWIMonitor.StationElements;

namespace KIWIMonitor.Oscill
{
    public class OscillogramToComtradeConverter
    {
        /// <summary>
        /// A signal id is a position in this list, so inserting or reordering entries changes the
        /// name of every later id.
        /// </summary>
        private static List<String> signalIdListAnalog = new List<string>()
                {
                    "U1",
                    "U2",
                    "U3",
                    "I1",
                    "I2",
                    "I3",
                    "f",
                    "id1",
                    "id2",
                    "id3",
                    "ud1",
                    "ud2",
                    "ud3",
                    "f",
                    "ia_f",
                    "ib_f",
                    "ic_f",
                    "ua_f",
                    "ub_f",
                    "uc_f",
                    "uab_f",
                    "ubc_f",
                    "uca_f",
                    "3u0_f",
                    "ia",
                    "ib",
                    "ib_r",
                    "ic",
                    "ua",
                    "ub",
                    "uc",
                    "uab",
                    "ubc",
                    "uca",
                    "3u0",
                    "3i0",
                    "Ia",
                    "Ib",
                    "Ib_r",
                    "Ic",
                    "Ua",
                    "Ub",
                    "Uc",
                    "Uab",
                    "Ubc",
                    "Uca",
                    "3U0",
                    "3I0",
                    "ia_av",
                    "ic_av",
                    "3u0_av",
                    "uab_av",
                    "ubc_av",
                    "Ia_av",
                    "Ic_av",
                    "3U0_av",
                    "Uab_av",
                    "Ubc_av",
                    "f_av",
                    "P",
                    "Q",
                    "S",
                    "cosFi",
                    "P_av",
                    "Q_av",
                    "S_av",
                    "cosFi_av",
                    "f_max",
                    "ia_max",
                    "ib_max",
                    "ic_max",
                    "ua_max",
                    "ub_max",
                    "uc_max",
                    "uab_max",
                    "ubc_max",
                    "3u0_max",
                    "Ia_max",
                    "Ib_max",
                    "Ic_max",
                    "Ua_max",
                    "Ub_max",
                    "Uc_max",
                    "Uab_max",
                    "Ubc_max",
                    "3U0_max"
                };

        /// <summary>
        /// Indexed by digital signal id the same way; ids past the end fall back to D_ names.
        /// </summary>
        private static List<String> signalIdListDiscrete = new List<string>()
                {
                    "dIn",
                    "dOut",
                    "PO_MAX_IA",
                    "PO_MAX_IB",
                    "PO_MAX_IB_r",
                    "PO_MAX_IC",
                    "PO_MAX_3I0",
                    "PO_MAX_UA",
                    "PO_MAX_UB",
                    "PO_MAX_UC",
                    "PO_MAX_3U0",
                    "PO_MAX_UAB",
                    "PO_MAX_UBC",
                    "PO_MAX_UCA",
                    "PO_MAX_IDA",
                    "PO_MAX_IDB",
                    "PO_MAX_IDC",
                    "PO_MAX_UDA",
                    "PO_MAX_UDB",
                    "PO_MAX_UDC",
                    "PO_MIN_IA",
                    "PO_MIN_IB",
                    "PO_MIN_IB_r",
                    "PO_MIN_IC",
                    "PO_MIN_UA",
                    "PO_MIN_UB",
                    "PO_MIN_UC",
                    "PO_MIN_UAB",
                    "PO_MIN_UBC",
                    "PO_MIN_UCA",
                    "PO_MIN_IA_NOT_VALID",
                    "PO_MIN_IC_NOT_VALID",
                    "PO_MIN_UA_NOT_VALID",
                    "PO_MIN_UB_NOT_VALID",
                    "PO_MIN_UC_NOT_VALID",
                    "PO_MIN_UAB_NOT_VALID",
                    "PO_MIN_UBC_NOT_VALID",
                    "PO_MIN_3U0_NOT_VALID",
                    "PO_U_IA",
                    "PO_U_IB",
                    "PO_U_IB_r",
                    "PO_U_IC",
                    "PO_U_UA",
                    "PO_U_UB",
                    "PO_U_UC",
                    "PO_U_UAB",
                    "PO_U_UBC",
                    "PO_U_UCA"
                };

        /// <summary>
        /// Overwrites both files. signalIdList needs AnalogCount + DigitalCount entries, and
        /// signalK must cover the analog ones. slices must hold RecordsCount records of bundleSize
        /// bytes; if it is too short, the .dat pass throws after the .cfg has already been written.
        /// </summary>
        public static void CreateComtradeFiles(DeviceItem.IvaOscill oscillogram, string cfgFilePath, string datFilePath, int modeWriteOsc = 0)
        {
            int recCount, bundleSize;
            // A record holds one 16-bit word per analog channel, then the digital bits packed 16
            // to a word and rounded up. For example, 4 analog and 20 digital channels give (35/16
            // = 2) + 4 = 6 words, which is 12 bytes.
            bundleSize = ((oscillogram.DigitalCount + 15) / 16 + oscillogram.AnalogCount) * 2;
            // The .cfg uses code page 866, while the .dat below uses the platform default
            // encoding.
            using (StreamWriter sr = new StreamWriter(cfgFilePath, false, Encoding.GetEncoding(866)))
            {
                // COMTRADE's first configuration line gives the station name, the recorder id and
                // the revision year.
                sr.WriteLine("MT,IVA,2013");
                // Gives the total channel count, then the analog count with A and the digital
                // count with D; 4 analog and 20 digital channels give "24,4A,20D".
                sr.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0},{1}A,{2}D",
                    oscillogram.DigitalCount + oscillogram.AnalogCount, oscillogram.AnalogCount, oscillogram.DigitalCount));

                // Channel numbers written are sId + 1, so they are 1-based and continue from the
                // analog group into the digital one.
                int sId = 0;

                for (var i = 0; i < oscillogram.AnalogCount; i++, sId++)
                {
                    // An id past the table falls back to "A_" plus the channel's position within
                    // the analog group.
                    String signalId = (oscillogram.signalIdList[sId] < signalIdListAnalog.Count) ? signalIdListAnalog[oscillogram.signalIdList[sId]] : "A_" + i;
                    String units = String.Empty;

                    // Only ids 0-2 get V and ids 3-5 get A; for example, id 4 is named "I2" with
                    // units A, and every other id gets blank units.
                    if (oscillogram.signalIdList[sId] < 3)
                        units = "V";
                    else if (oscillogram.signalIdList[sId] < 6)
                        units = "A";

                    double k = oscillogram.signalK[sId];

                    double multiplier = 1;
                    // The fields are number, id, phase, circuit, units, multiplier k, offset 0.0,
                    // skew 0.0, min and max (the full Int16 range of the raw values written to the
                    // .dat), primary 1, secondary 1 and S. ToString("F6") follows the current
                    // culture, so the Replace turns a decimal comma into a point.
                    sr.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0},{1},,,{2},{3},0.0,0.0,{4},{5},{6},1,S",
                        sId + 1, signalId, units, k, "-32768", "32767", multiplier.ToString("F6").Replace(',', '.')));
                }

                for (int i = 0; i < oscillogram.DigitalCount; i++, sId++)
                {
                    String signalId = (oscillogram.signalIdList[sId] < signalIdListDiscrete.Count) ? signalIdListDiscrete[oscillogram.signalIdList[sId]] : "D_" + i;


                    // A digital channel line with its normal state set to 0.
                    sr.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0},{1},,,0", sId + 1, signalId));

                }

                // A line frequency of 50 is written for sampling rates 250, 500, 1000 and 2000,
                // and 60 for any other rate; 1200, for example, gives 60.
                if ((oscillogram.Frequency == 1000) || (oscillogram.Frequency == 2000) || (oscillogram.Frequency == 250) || (oscillogram.Frequency == 500))
                    sr.WriteLine(50.ToString(CultureInfo.InvariantCulture));
                else
                    sr.WriteLine(60.ToString(CultureInfo.InvariantCulture));


                // Declares a single sampling rate, followed by that rate and the last sample
                // number.
                sr.WriteLine(1.ToString(CultureInfo.InvariantCulture));

                sr.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0},{1}", oscillogram.Frequency, oscillogram.RecordsCount));

                // The first-sample time is StartTime minus PredRecordCount samples. For example,
                // with Frequency 1000 and PredRecordCount 200 it is 0.2 s, or 2,000,000 ticks,
                // earlier; the cast to long truncates any fraction of a tick.
                var startTimeWithPreevTicks = new DateTime((long)(oscillogram.StartTime.Ticks - oscillogram.PredRecordCount * 1.0 / (oscillogram.Frequency) * TimeSpan.TicksPerSecond));
                // The time is written as dd/MM/yyyy,HH:mm:ss followed by six digits: the padded
                // milliseconds, then (Ticks / 10) % 1000, the microseconds within the millisecond.
                // So 123 ms and 456 µs give ".123456".
                sr.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0:dd}/{0:MM}/{0:yyyy},{0:HH:mm:ss}.{1}{2}", startTimeWithPreevTicks, startTimeWithPreevTicks.Millisecond.ToString().PadLeft(3, '0'), ((startTimeWithPreevTicks.Ticks / 10) % 1000).ToString().PadLeft(3, '0')));

                // The trigger time is StartTime itself, without the pre-record shift.
                var startTime = oscillogram.StartTime;
                sr.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0:dd}/{0:MM}/{0:yyyy},{0:HH:mm:ss}.{1}{2}", startTime, startTime.Millisecond.ToString().PadLeft(3, '0'), ((startTime.Ticks / 10) % 1000).ToString().PadLeft(3, '0')));
                // These lines give the data file type, a time multiplier of 1, the time codes and
                // the time quality fields.
                sr.WriteLine("ASCII");
                sr.WriteLine(1.ToString(CultureInfo.InvariantCulture));
                sr.WriteLine("+00h00, +00h00");
                sr.WriteLine("0, 0");
            }

            recCount = oscillogram.RecordsCount;
            using (StreamWriter sr = new StreamWriter(datFilePath, false, Encoding.Default))
            {
                
                for (int i = 0; i < recCount; i++)
                {
                    // Each line starts with the 1-based sample number and its time in
                    // microseconds, 1,000,000 / Frequency × i truncated to uint; at 1000 Hz,
                    // record 3 gets 3000.
                    sr.Write(String.Format(CultureInfo.InvariantCulture, "{0,10},{1,10}", i + 1, (uint)(1000000 / (double)oscillogram.Frequency * i))); //время

                    #region сигналы непрерывные
                    for (int j = 0; j < oscillogram.AnalogCount; j++)
                    {
                        // Analog channel j of record i is the signed 16-bit value at byte i ×
                        // bundleSize + 2j, read in the machine's byte order and written unscaled.
                        int val = BitConverter.ToInt16(oscillogram.slices, i * bundleSize + 2 * j);
                        sr.Write(String.Format(CultureInfo.InvariantCulture, ",{0,10}", val));
                    }

                    #endregion
                    #region сигналы дискретн
                    for (int j = 0; j < oscillogram.DigitalCount; j++)
                    {
                        // Digital channel j is bit j % 16 of word AnalogCount + j / 16, counting
                        // from the least significant bit. With 4 analog channels, j = 17 reads bit
                        // 1 of word 5, which is byte offset 10 in the record.
                        ushort val16 = BitConverter.ToUInt16(oscillogram.slices, i * bundleSize + 2 * (oscillogram.AnalogCount + j / 16));
                        int isOne = (val16 & (1 << (j % 16))) != 0 ? 1 : 0;
                        string sVal = (isOne == 0) ? "0" : "1";
                        sr.Write(String.Format(CultureInfo.InvariantCulture, ",{0,2}", sVal));
                    }

                    // Ends the record's line once its analog and digital values are written.
                    sr.WriteLine();
                    #endregion
                }


            }
        }
    }
}
