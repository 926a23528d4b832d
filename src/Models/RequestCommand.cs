/*
 * Carries a command string and its password_command string.
 */
namespace KIWIMonitor.Models
{
    public class RequestCommand
    {
        public string command { get; set; }
        public string password_command { get; set; }
    }
}
