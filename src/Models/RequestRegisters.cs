/*
 * A request body listing register blocks, each given as a string start, a quantity and a function
 * code, the same shape as the register items in the reply.
 */
using System.Collections.ObjectModel;

namespace KIWIMonitor.Models
{
    public class RequestRegisters
    {
        public ObservableCollection<RequestRegister> registers { get; set; }
    }

    public class RequestRegister
    {
        public string start { get; set; }
        public short quantity { get; set; }
        public short functioncode { get; set; }
    }
}
