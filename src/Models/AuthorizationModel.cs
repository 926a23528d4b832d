/*
 * Holds a login request of email and password, and the reply wrapper whose result is a
 * ResponseJsonUser.
 */
namespace KIWIMonitor.Models
{
    public class ResponseJson_authorizationPsw
    {
        public string status { get; set; }
        public int code { get; set; }
        public ResponseJsonUser result { get; set; }
    }

    public class AuthorizationPsw
    {
        public string email { get; set; }
        public string password { get; set; }
    }
}
