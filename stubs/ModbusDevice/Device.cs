// Stand-in for a Modbus device of the station (a protection relay terminal): it keeps a register table
// and answers Modbus TCP (on a loopback port) and Modbus RTU (on a serial device path, e.g. a socat pty)
// with functions 1, 2, 3, 4, 5, 6 and 16 over that table, and function 65 file access as
// src/Modbus/Modbus.cs frames it, serving oscillogram files in the format DeviceItem.IvaOscill.Parse reads.
//
// Function 65 (numbers big-endian like the rest of Modbus):
//   request  addr 65 sub 0 len payload[len] crc;   reply  addr 65 sub 0 len status(0 = done) data[len-1] crc
//   0x17 count  payload [4]                        -> count(2) first index(2)
//   0x16 list   payload index(2) number(2)         -> 21 bytes per oscillogram (at most 10): time ms(8)
//                                                     length(4) size(4) source type(1) number(2) reserve(2)
//   0x1F open   payload mode(1) path(ASCII) 0      -> id(1) size(4) time ms(8); the last number in the
//                                                     path is the oscillogram number
//   0x21 block  payload id(1) offset(4) length(1)  -> the file's bytes from offset, up to length
//   0x22 close  payload id(1)                      -> nothing
//   any other subfunction                          -> exception reply addr 0xC1 1 (illegal function) crc
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

namespace ModbusDevice;

public class Device
{
    /// <summary>Holding registers, also read as input registers.</summary>
    public readonly ushort[] Registers = new ushort[0x10000];
    /// <summary>Coils, also read as discrete inputs.</summary>
    public readonly bool[] Coils = new bool[0x10000];
    public int TcpPort { get; private set; }

    readonly byte unit;
    readonly List<(long time, byte[] file)> oscs = new();
    readonly Dictionary<byte, byte[]> files = new();
    readonly List<TcpClient> clients = new();
    readonly object sync = new();
    byte nextId = 1;

    public Device(byte unit, int oscCount)
    {
        this.unit = unit;
        long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        for (int i = 1; i <= oscCount; i++) oscs.Add((now - (oscCount - i) * 60000L, Oscillogram(i, now * 1000)));
    }

    /// <summary>Registers from a file of "address value" lines (hex).</summary>
    public void Load(string path)
    {
        foreach (var line in File.ReadAllLines(path))
        {
            var f = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (f.Length == 2 && !line.StartsWith('#')) Registers[Convert.ToInt32(f[0], 16)] = Convert.ToUInt16(f[1], 16);
        }
    }

    /// <summary>One oscillogram file: 512-byte header, records of a digital word, two analog words and 0xABCD.</summary>
    static byte[] Oscillogram(int num, long startMicros)
    {
        const int records = 200, recLen = 8;
        var f = new byte[512 + records * recLen];
        BitConverter.GetBytes(0x05C17700u).CopyTo(f, 0);
        f[4] = 2; f[5] = 2; f[6] = 1;                      // version, analog, digital channels
        BitConverter.GetBytes(startMicros).CopyTo(f, 8);
        BitConverter.GetBytes((ushort)1000).CopyTo(f, 16); // Hz
        BitConverter.GetBytes((ushort)50).CopyTo(f, 18);   // records before the start
        BitConverter.GetBytes(num).CopyTo(f, 24);
        for (int c = 0; c < 3; c++) BitConverter.GetBytes((ushort)(c + 1)).CopyTo(f, 28 + c * 2);
        for (int c = 0; c < 2; c++) BitConverter.GetBytes(0.01f).CopyTo(f, 92 + c * 4);
        for (int r = 0; r < records; r++)
        {
            int o = 512 + r * recLen;
            BitConverter.GetBytes((ushort)(r >= 50 ? 1 : 0)).CopyTo(f, o);
            for (int c = 0; c < 2; c++)
                BitConverter.GetBytes((short)(1000 * num * Math.Sin(2 * Math.PI * (50.0 * r / 1000 + c / 3.0)))).CopyTo(f, o + 2 + c * 2);
            BitConverter.GetBytes((ushort)0xABCD).CopyTo(f, o + 6);
        }
        return f;
    }

    static int W(byte[] b, int o) => b[o] << 8 | b[o + 1];
    static byte[] Ex(byte fn, byte code) => new[] { (byte)(fn | 0x80), code };

    /// <summary>Answers one request PDU (function and data) with the reply PDU.</summary>
    public byte[] Answer(byte[] pdu)
    {
        byte fn = pdu[0];
        lock (sync)
        {
            if (fn == 65) return File65(pdu);
            if (fn > 6 && fn != 16) return Ex(fn, 1);
            if (pdu.Length < 5) return Ex(fn, 3);
            int a = W(pdu, 1), n = W(pdu, 3);
            switch (fn)
            {
                case 1: case 2:
                    if (n < 1 || n > 2000) return Ex(fn, 3);
                    if (a + n > Coils.Length) return Ex(fn, 2);
                    var bits = new byte[2 + (n + 7) / 8];
                    bits[0] = fn; bits[1] = (byte)(bits.Length - 2);
                    for (int k = 0; k < n; k++) if (Coils[a + k]) bits[2 + k / 8] |= (byte)(1 << (k % 8));
                    return bits;
                case 3: case 4:
                    if (n < 1 || n > 125) return Ex(fn, 3);
                    if (a + n > Registers.Length) return Ex(fn, 2);
                    var regs = new byte[2 + n * 2];
                    regs[0] = fn; regs[1] = (byte)(n * 2);
                    for (int k = 0; k < n; k++) { regs[2 + k * 2] = (byte)(Registers[a + k] >> 8); regs[3 + k * 2] = (byte)Registers[a + k]; }
                    return regs;
                case 5:
                    if (n != 0xFF00 && n != 0) return Ex(fn, 3);
                    Coils[a] = n == 0xFF00;
                    return pdu[..5];
                case 6:
                    Registers[a] = (ushort)n;
                    return pdu[..5];
                default: // 16
                    if (n < 1 || n > 123 || pdu.Length < 6 || pdu[5] != n * 2 || pdu.Length < 6 + n * 2) return Ex(fn, 3);
                    if (a + n > Registers.Length) return Ex(fn, 2);
                    for (int k = 0; k < n; k++) Registers[a + k] = (ushort)W(pdu, 6 + k * 2);
                    return pdu[..5];
            }
        }
    }

    byte[] File65(byte[] pdu)
    {
        byte sub = pdu[1];
        byte[] p = pdu[4..(4 + pdu[3])];
        byte status = 0;
        var data = new List<byte>();
        switch (sub)
        {
            case 0x17:
                data.AddRange(new byte[] { (byte)(oscs.Count >> 8), (byte)oscs.Count, 0, 0 });
                break;
            case 0x16:
                for (int i = W(p, 0); i < Math.Min(W(p, 0) + Math.Min(W(p, 2), 10), oscs.Count); i++)
                {
                    data.AddRange(BE(oscs[i].time, 8)); data.AddRange(BE(oscs[i].file.Length, 4)); data.AddRange(BE(oscs[i].file.Length, 4));
                    data.Add(1); data.AddRange(BE(i + 1, 2)); data.AddRange(new byte[2]);
                }
                break;
            case 0x1F:
                var m = Regex.Match(Encoding.ASCII.GetString(p, 1, p.Length - 2), @"(\d+)\D*$");
                int num = m.Success ? int.Parse(m.Groups[1].Value) : 0;
                if (num < 1 || num > oscs.Count) { status = 1; break; }
                files[nextId] = oscs[num - 1].file;
                data.Add(nextId++); data.AddRange(BE(oscs[num - 1].file.Length, 4)); data.AddRange(BE(oscs[num - 1].time, 8));
                break;
            case 0x21:
                if (!files.TryGetValue(p[0], out var file)) { status = 2; break; }
                int off = W(p, 1) << 16 | W(p, 3);
                data.AddRange(file.Skip(off).Take(p[5]));
                break;
            case 0x22:
                status = files.Remove(p[0]) ? (byte)0 : (byte)2;
                break;
            default:
                return Ex(65, 1);
        }
        return new byte[] { 65, sub, 0, (byte)(1 + data.Count), status }.Concat(data).ToArray();
    }

    static byte[] BE(long v, int n) => Enumerable.Range(0, n).Select(i => (byte)(v >> (8 * (n - 1 - i)))).ToArray();

    public static ushort Crc(byte[] b, int len)
    {
        ushort crc = 0xFFFF;
        for (int i = 0; i < len; i++)
        {
            crc ^= b[i];
            for (int k = 0; k < 8; k++) crc = (ushort)((crc & 1) != 0 ? crc >> 1 ^ 0xA001 : crc >> 1);
        }
        return crc;
    }

    /// <summary>Answers Modbus TCP on host:port (port 0: any free one, see TcpPort).</summary>
    public void ServeTcp(string host, int port)
    {
        var listener = new TcpListener(IPAddress.Parse(host), port);
        listener.Start();
        TcpPort = ((IPEndPoint)listener.LocalEndpoint).Port;
        Background(() =>
        {
            while (true)
            {
                var c = listener.AcceptTcpClient();
                lock (clients) clients.Add(c);
                Background(() => ServeClient(c));
            }
        });
    }

    void ServeClient(TcpClient c)
    {
        try
        {
            var s = c.GetStream();
            var h = new byte[7];
            while (ReadAll(s, h))
            {
                var pdu = new byte[W(h, 4) - 1];
                if (!ReadAll(s, pdu)) break;
                if (h[6] != unit) continue;
                var r = Answer(pdu);
                s.Write(h[..4].Concat(BE(r.Length + 1, 2)).Append(h[6]).Concat(r).ToArray());
            }
        }
        catch (Exception e) when (e is IOException || e is ObjectDisposedException) { }
        finally { c.Close(); lock (clients) clients.Remove(c); }
    }

    static bool ReadAll(Stream s, byte[] b)
    {
        for (int n = 0, r; n < b.Length; n += r)
            if ((r = s.Read(b, n, b.Length - n)) == 0) return false;
        return true;
    }

    /// <summary>Closes every TCP connection, as a device that restarts does.</summary>
    public void DropClients()
    {
        lock (clients) foreach (var c in clients.ToArray()) c.Close();
    }

    /// <summary>Answers Modbus RTU on a serial device path.</summary>
    public void ServeRtu(string path)
    {
        var sp = new SerialPort(path, 9600) { ReadTimeout = 50 };
        sp.Open();
        Background(() =>
        {
            var buf = new List<byte>();
            while (true)
            {
                try { buf.Add((byte)sp.ReadByte()); }
                catch (TimeoutException) { if (buf.Count >= 4) Frame(sp, buf.ToArray()); buf.Clear(); continue; }
                catch (Exception) { return; } // the line is gone
                int need = buf.Count < 2 ? 0 : buf[1] switch
                {
                    >= 1 and <= 6 => 8,
                    16 => buf.Count < 7 ? 0 : 9 + buf[6],
                    65 => buf.Count < 5 ? 0 : 7 + buf[4],
                    _ => 0 // unknown length: the pause after it ends the frame
                };
                if (need > 0 && buf.Count == need) { Frame(sp, buf.ToArray()); buf.Clear(); }
            }
        });
    }

    void Frame(SerialPort sp, byte[] f)
    {
        if (f[0] != unit || Crc(f, f.Length - 2) != (f[^2] | f[^1] << 8)) return;
        var r = new byte[] { unit }.Concat(Answer(f[1..^2])).ToArray();
        ushort crc = Crc(r, r.Length);
        r = r.Append((byte)crc).Append((byte)(crc >> 8)).ToArray();
        sp.Write(r, 0, r.Length);
    }

    static void Background(Action a) => new Thread(() => a()) { IsBackground = true }.Start();
}
