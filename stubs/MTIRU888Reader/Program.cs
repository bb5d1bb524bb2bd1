// STAND-IN: a simulated MTI RU-888 reader for tests and tries without the hardware. The real
// reader is USB HID (Windows only here); this one serves the same request frames over TCP on
// 127.0.0.1 and answers each with one zero-padded 64-byte reply frame, [cmd+1][length][status]
// [data...], as Connect.Devices.MTIRU888Reader decodes it. It reports its --tag list on
// inventory, keeps the tag memory it is written, honours locks and kills, and prints one line per
// request and per memory change.
//
// usage: MTIRU888Reader --port N [--tag EPCHEX:RSSI]...
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;

var tags = new List<Tag>();
int port = 0;
for (var i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--port") port = int.Parse(args[i + 1]);
    else if (args[i] == "--tag")
    {
        var parts = args[i + 1].Split(':');
        tags.Add(new Tag(Convert.FromHexString(parts[0]), parts.Length > 1 ? byte.Parse(parts[1]) : (byte)0));
    }
}
if (port == 0)
{
    Console.Error.WriteLine("usage: MTIRU888Reader --port N [--tag EPCHEX:RSSI]...");
    return 2;
}
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine("listening on 127.0.0.1:" + port);
while (true)
{
    using var client = listener.AcceptTcpClient();
    Console.WriteLine("client connected");
    Serve(client.GetStream(), tags);
    Console.WriteLine("client disconnected");
}

static void Serve(Stream stream, List<Tag> tags)
{
    var cursor = 0;
    Tag selected = null;
    try
    {
        while (true)
        {
            var head = ReadExactly(stream, 2);
            var payload = ReadExactly(stream, Math.Max(0, head[1] - 2));
            var command = head[0];
            Console.WriteLine("request " + command.ToString("X2") + " " + Convert.ToHexString(payload));
            var live = tags.Where(t => !t.Killed).ToList();
            switch (command)
            {
                case 0x10: // module id: firmware 1.2.3, hardware "RU888"
                    Reply(stream, command, 0x00, payload[0] == 0 ? new byte[] { 1, 2, 3 } : "RU888"u8.ToArray());
                    break;
                case 0x43: // inventory with RSSI: start a round or fetch the next tag
                    cursor = payload[0] == 1 ? 0 : cursor + 1;
                    if (cursor >= live.Count)
                    {
                        Reply(stream, command, 0x13);
                        break;
                    }
                    var tag = live[cursor];
                    var data = new List<byte> { (byte)(live.Count - cursor - 1), tag.Rssi, 0xA4, 0x35, 0x0D, (byte)(tag.Epc.Length + 2), tag.Pc[0], tag.Pc[1] };
                    data.AddRange(tag.Epc);
                    Reply(stream, command, 0x00, data.ToArray());
                    break;
                case 0xC0: // power level
                    Console.WriteLine("power " + payload[0]);
                    Reply(stream, command, 0x00);
                    break;
                case 0x33: // select by EPC
                    selected = live.FirstOrDefault(t => t.Epc.SequenceEqual(payload.Skip(1).Take(payload[0])));
                    Reply(stream, command, (byte)(selected == null ? 0x09 : 0x00));
                    break;
                case 0x35: // write: bank, word address, password(4), word count, data
                    if (selected == null) { Reply(stream, command, 0x09); break; }
                    int bank = payload[0], address = payload[1], words = payload[6];
                    if (selected.Locked.Contains(bank)) { Reply(stream, command, 0x84); break; }
                    var memory = selected.Banks[bank];
                    if ((address + words) * 2 > memory.Length) { Reply(stream, command, 0x83); break; }
                    Array.Copy(payload, 7, memory, address * 2, words * 2);
                    Console.WriteLine("memory " + Convert.ToHexString(selected.Epc) + " bank " + bank + " " + Convert.ToHexString(memory));
                    Reply(stream, command, 0x00, (byte)words);
                    break;
                case 0x3B: // lock: action, target, password(4)
                    if (selected == null) { Reply(stream, command, 0x09); break; }
                    var lockedBank = payload[1] <= 1 ? 0 : payload[1] - 1;
                    if (payload[0] >= 2) selected.Locked.Add(lockedBank); else selected.Locked.Remove(lockedBank);
                    Console.WriteLine("lock " + Convert.ToHexString(selected.Epc) + " bank " + lockedBank + " action " + payload[0]);
                    Reply(stream, command, 0x00);
                    break;
                case 0x3D: // kill: password(4) against the reserved bank's kill password
                    if (selected == null) { Reply(stream, command, 0x09); break; }
                    if (!payload.Take(4).SequenceEqual(selected.Banks[0].Take(4))) { Reply(stream, command, 0x03); break; }
                    selected.Killed = true;
                    Console.WriteLine("killed " + Convert.ToHexString(selected.Epc));
                    Reply(stream, command, 0x00);
                    break;
                default:
                    Reply(stream, command, 0x0F);
                    break;
            }
        }
    }
    catch (IOException)
    {
    }
}

static byte[] ReadExactly(Stream stream, int count)
{
    var buffer = new byte[count];
    var done = 0;
    while (done < count)
    {
        var read = stream.Read(buffer, done, count - done);
        if (read == 0) throw new IOException("closed");
        done += read;
    }
    return buffer;
}

static void Reply(Stream stream, byte command, byte status, params byte[] data)
{
    var frame = new byte[64];
    frame[0] = (byte)(command + 1);
    frame[1] = (byte)(3 + data.Length);
    frame[2] = status;
    data.CopyTo(frame, 3);
    stream.Write(frame, 0, frame.Length);
    stream.Flush();
}

class Tag
{
    public Tag(byte[] epc, byte rssi)
    {
        Epc = epc;
        Rssi = rssi;
        Pc = new[] { (byte)(epc.Length / 2 << 3), (byte)0 };
        // Reserved (kill and access passwords), EPC, TID and user memory.
        Banks = new[] { new byte[8], new byte[4 + epc.Length], new byte[12], new byte[64] };
    }

    public byte[] Epc { get; }
    public byte Rssi { get; }
    public byte[] Pc { get; }
    public byte[][] Banks { get; }
    public HashSet<int> Locked { get; } = new HashSet<int>();
    public bool Killed { get; set; }
}
