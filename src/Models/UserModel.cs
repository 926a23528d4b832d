/*
 * ResponseJsonUser is the result of a password authorization reply; JsonUserAuto carries the same
 * two key fields without renewalToken.
 */
namespace KIWIMonitor.Models
{
    public class ResponseJsonUser
    {
        public string accessKeyId { get; set; }
        public string renewalToken { get; set; }
        public string secretAccessKey { get; set; }
    }

    public class JsonUserAuto
    {
        public string accessKeyId { get; set; }
        public string secretAccessKey { get; set; }
    }
}
