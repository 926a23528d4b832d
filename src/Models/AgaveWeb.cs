/*
 * Declares an internal class with only an empty public constructor.
 */
using System.Net.Http;

namespace KIWIMonitor.Models
{
    class AgaveWeb
    {
        public AgaveWeb() { }
    }

}
