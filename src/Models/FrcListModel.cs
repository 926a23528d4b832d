/*
 * Shapes the JSON reply of a facilities list. Each result item pairs a facility with a role, a
 * user and the equipment items in things. It reuses the equipment item type, and the same paging
 * filter type as the equipment list.
 */
using System.Collections.ObjectModel;

namespace KIWIMonitor.Models
{
    public class ResponseJson_facilities
    {
        public string status { get; set; }
        public int code { get; set; }
        public ResponseJsonResult result { get; set; }
    }

    public class ResponseJsonResult
    {
        public ResponseJsonResultItemFilter filters { get; set; }
        public ResponseJsonResultItem[] items { get; set; }
        public string reqId { get; set; }
        public string state { get; set; }
    }

    /// <summary>
    /// Paging bounds, shared by the facility and equipment results.
    /// </summary>
    public class ResponseJsonResultItemFilter
    {
        public int limit { get; set; }
        public int start { get; set; }
    }

    public class ResponseJsonResultItem
    {
        public ResponseJsonResultItemsFacility facility { get; set; }
        public string id { get; set; }
        public ResponseJsonResultItemsRole role { get; set; }
        public ResponseJsonResultItemsUser user { get; set; }
        /// <summary>
        /// An ObservableCollection, so it raises change notifications; its elements are the same
        /// type that the equipment list returns.
        /// </summary>
        public ObservableCollection<ResponseJsonEquipmentsResultItem> things { get; set; }

        /// <summary>
        /// ID and Name read through facility and throw NullReferenceException when it is null.
        /// </summary>
        public string ID { get {return facility.id; } }
        public string Name { get {return facility.name;} }
    }

    public class ResponseJsonResultItemsFacility
    {
        public string address { get; set; }
        public string id { get; set; }
        public string name { get; set; }
        public string photo { get; set; }
    }

    public class ResponseJsonResultItemsRole
    {
        public string id { get; set; }
    }

    public class ResponseJsonResultItemsUser
    {
        public string id { get; set; }
        public string lastname { get; set; }
        public string middlename { get; set; }
        public string name { get; set; }
        public string photo { get; set; }
    }
}
