// Stand-in for a Modbus device of the monitored station (see Device.cs).
// usage: ModbusDevice [--unit 1] [--tcp 127.0.0.1:5020] [--rtu /dev/pts/N|link] [--regs registers.txt] [--osc 2]
using ModbusDevice;

var opt = new Dictionary<string, string> { ["--unit"] = "1", ["--tcp"] = "127.0.0.1:5020", ["--osc"] = "2" };
for (int i = 0; i + 1 < args.Length; i += 2) opt[args[i]] = args[i + 1];

var dev = new Device(byte.Parse(opt["--unit"]), int.Parse(opt["--osc"]));
if (opt.TryGetValue("--regs", out var regs)) dev.Load(regs);
var tcp = opt["--tcp"].Split(':');
dev.ServeTcp(tcp[0], int.Parse(tcp[1]));
Console.WriteLine($"Modbus TCP on {opt["--tcp"]}, unit {opt["--unit"]}");
if (opt.TryGetValue("--rtu", out var rtu))
{
    dev.ServeRtu(rtu);
    Console.WriteLine($"Modbus RTU on {rtu}");
}
Thread.Sleep(Timeout.Infinite);
