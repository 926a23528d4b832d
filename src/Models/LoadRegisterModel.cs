/*
 * Shapes JSON replies about device registers and journals. The registers and journals wrappers
 * both carry a result whose shadow holds an online flag and a list of register blocks, each with a
 * start, function code, quantity and nullable data words. A separate wrapper carries journal
 * pages: a base64 string, filter settings, a total count and items. Each item's data object lists
 * event codes, access levels, status registers and signal strings.
 * ResponseJsonGetModbusCommandResult holds only a request id.
 */
using KIWIMonitor.StationElements;
using System;
using System.Collections.ObjectModel;

namespace KIWIMonitor.Models
{
    public class ResponseJson_getRegisters
    {
        public string status { get; set; }
        public int code { get; set; }
        public ResponseJsonGetRegistersResult result { get; set; }
    }

    public class ResponseJson_getJournals
    {
        public string status { get; set; }
        public int code { get; set; }
        public ResponseJsonGetJournalsResult result { get; set; }
    }

    public class ResponseJsonGetJournalsResult
    {
        /// <summary>
        /// Reuses the registers shadow type, so journal and register replies share the online flag
        /// and register-list shape.
        /// </summary>
        public ResponseJsonGetRegistersResultShadow shadow { get; set; }
        public string updated { get; set; }
    }

    public class ResponseJsonGetJournalResultMain
    {
        public ResponseJsonGetJournalResult result { get; set; }
        public string status { get; set; }
        public int code { get; set; }
    }

    #region ResponseJsonJournalResult

    public class ResponseJsonGetJournalResult
    {
        public string base64 { get; set; }
        public ObservableCollection<ResponseJsonGetJournalResultItem> items { get; set; }
        public ResponseJsonGetJournalResultFilters filters { get; set; }
        public int totals { get; set; }
    }

    public class ResponseJsonGetJournalResultFilters
    {
        public int limit { get; set; }
        public int start { get; set; }
        /// <summary>
        /// Nullable, so a reply without a time bound leaves them null instead of 0.
        /// </summary>
        public int? timestampGte { get; set; }
        public int? timestampLte { get; set; }
        public string[] types { get; set; }
    }

    public class ResponseJsonGetJournalResultItem
    {
        /// <summary>
        /// devref holds a DeviceItem object, letting an item point back to a device. IsOsc,
        /// res_message and the two res_timestamp forms are settable like the reply fields.
        /// </summary>
        public bool IsOsc { set; get; }
        public DeviceItem devref { get; set; }
        public string res_message { get; set; }
        public string res_timestamp { get; set; }
        public long res_timestamp_long { get; set; }

        public ResponseJsonGetJournalResultItemsData data { get; set; }
        public string id { get; set; }
        public string type { get; set; }
        /// <summary>
        /// Here timestamp and timeoffset are strings, while the data object has numeric timestamp
        /// and timeoffset.
        /// </summary>
        public string timestamp { get; set; }
        public string timeoffset { get; set; }
        public ResponseThing thing { get; set; }
        public string filename { get; set; }
        public string mimetype { get; set; }
        public string signal { get; set; }
        public string updated { get; set; }
   
    }
    public class ResponseThing
    {
        public string id { get; set; }
    }
    /// <summary>
    /// Non-nullable ints such as event_code and record_number read 0 when not set, while the string
    /// fields stay null.
    /// </summary>
    public class ResponseJsonGetJournalResultItemsData
    {
        public string status_register_0 { get; set; }
        public string status_register_1 { get; set; }
        public string status_register_2 { get; set; }
        public string status_register_3 { get; set; }
        public string status_register_4 { get; set; }
        public string status_register_5 { get; set; }
        public long timestamp { get; set; }
        public int event_code { get; set; }
        public int event_info { get; set; }
        public int CPAccessLevelID { get; set; }
        public int KIWIAccessLevelID { get; set; }
        public string Text { get; set; }
        public int record_number { get; set; }
        public String EmergencySignals { get; set; }
        public String FaultSignals { get; set; }
        public string Parameters { get; set; }
        public string PreventiveSignals { get; set; }
        public string AnalogOutputSignals { get; set; }
        public string BinaryOutputs { get; set; }
        public string binaryInput { get; set; }
        public string binaryInputSignals { get; set; }
        public string binaryOutputSignals { get; set; }
        public string events { get; set; }
        public string MsgData { get; set; }
        /// <summary>
        /// Each element is limited to the Int32 range despite the name.
        /// </summary>
        public int[] MsgDataLongArr { get; set; }
        public int MsgID { get; set; }
        public int SCADAAccessLevelID { get; set; }
        public int reserve { get; set; }
        public int timeoffset { get; set; }
    }
    #endregion
    public class ResponseJsonGetModbusCommandResult
    {
        public string reqId { get; set; }
    }

    #region ResponseJsonGetRegistersResult

    public class ResponseJsonGetRegistersResult
    {
        public ResponseJsonGetRegistersResultShadow shadow { get; set; }
        public string updated { get; set; }
    }

    public class ResponseJsonGetRegistersResultShadow
    {
        public bool online { get; set; }
        public ObservableCollection<ResponseJsonGetRegistersResultShadowRegistersItem> registers { get; set; }
    }

    public class ResponseJsonGetRegistersResultShadowRegistersItem
    {
        /// <summary>
        /// Each element is a nullable UInt16, so a single register value may be null.
        /// </summary>
        public ObservableCollection<System.Nullable<System.UInt16>> data { get; set; }
        public System.Int16 functioncode { get; set; }
        public System.Int16 quantity { get; set; }
        /// <summary>
        /// start is a string, not a number, just as in RequestRegister; functioncode and quantity
        /// are Int16, the same type as RequestRegister's short fields.
        /// </summary>
        public string start { get; set; }
    }
    #endregion
}
