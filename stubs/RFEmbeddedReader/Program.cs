// STAND-IN: a simulated RF-Embedded PUR reader for tests and tries without the hardware.
// It speaks the RFE frame protocol as Connect.Devices.RFEmbeddedPURReader implements it
// ("RFE" 01 code(2, high byte first) 02 n [03 payload] 04 xor-checksum), answers the requests
// that driver sends, keeps the settings it is sent, pushes inventory, heartbeat and state
// notifications, and prints one line per request it handles.
//
// usage: RFEmbeddedReader (--port N | --serial PATH) [--tag EPCHEX:RSSI]...
//   --port N       listen on 127.0.0.1:N, one client at a time
//   --serial PATH  serve a serial line, e.g. one end of a socat pseudo-terminal pair
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

var tags = new List<(byte[] Epc, byte Rssi)>();
int port = 0;
string serial = null;
for (var i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--port") port = int.Parse(args[i + 1]);
    else if (args[i] == "--serial") serial = args[i + 1];
    else if (args[i] == "--tag")
    {
        var parts = args[i + 1].Split(':');
        tags.Add((Convert.FromHexString(parts[0]), parts.Length > 1 ? byte.Parse(parts[1]) : (byte)0));
    }
}
if (port == 0 && serial == null)
{
    Console.Error.WriteLine("usage: RFEmbeddedReader (--port N | --serial PATH) [--tag EPCHEX:RSSI]...");
    return 2;
}

// Answer every request once into nowhere, so that the first real answers come without delay.
new Reader(Stream.Null, tags).WarmUp();

if (serial != null)
{
    using var line = new FileStream(serial, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
    Console.WriteLine("serving " + serial);
    new Reader(line, tags).Run();
    return 0;
}
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine("listening on 127.0.0.1:" + port);
while (true)
{
    using var client = listener.AcceptTcpClient();
    Console.WriteLine("client connected");
    new Reader(client.GetStream(), tags).Run();
    Console.WriteLine("client disconnected");
}

class Reader
{
    private readonly Stream _stream;
    private readonly List<(byte[] Epc, byte Rssi)> _tags;
    private readonly object _writeLock = new object();
    private readonly Dictionary<int, byte[]> _params = new Dictionary<int, byte[]>();
    private ushort _attenuation;
    private short _sensitivity = -90;
    private byte _heartBeatType;
    private int _heartBeatInterval = 500;
    private bool _cyclic;
    private volatile bool _closed;

    public Reader(Stream stream, List<(byte[] Epc, byte Rssi)> tags)
    {
        _stream = stream;
        _tags = tags;
    }

    public void WarmUp()
    {
        var output = Console.Out;
        Console.SetOut(TextWriter.Null);
        foreach (var code in new[] { 0x0101, 0x0102, 0x0103, 0x0104, 0x0105, 0x0201, 0x0203, 0x0281, 0x0282, 0x0283, 0x0302, 0x0303, 0x0320, 0x0330, 0x5001, 0x5002 })
            Handle(code, new byte[] { 0x00, 0x02, 0x01, 0x01 });
        SendInventory();
        Console.SetOut(output);
    }

    public void Run()
    {
        new Thread(PushNotifications) { IsBackground = true }.Start();
        var buffer = new List<byte>();
        var chunk = new byte[1024];
        try
        {
            int read;
            while ((read = _stream.Read(chunk, 0, chunk.Length)) > 0)
            {
                buffer.AddRange(chunk.Take(read));
                while (TryCutFrame(buffer, out var code, out var payload))
                    Handle(code, payload);
            }
        }
        catch (IOException)
        {
        }
        _closed = true;
    }

    private static bool TryCutFrame(List<byte> buffer, out int code, out byte[] payload)
    {
        code = 0;
        payload = null;
        while (buffer.Count >= 3 && !(buffer[0] == 'R' && buffer[1] == 'F' && buffer[2] == 'E'))
            buffer.RemoveAt(0);
        if (buffer.Count < 10)
            return false;
        var length = buffer[7];
        var size = length > 0 ? 11 + length : 10;
        if (buffer.Count < size)
            return false;
        code = buffer[4] << 8 | buffer[5];
        payload = length > 0 ? buffer.GetRange(9, length).ToArray() : new byte[0];
        buffer.RemoveRange(0, size);
        return true;
    }

    private void Handle(int code, byte[] p)
    {
        Console.WriteLine("request " + code.ToString("X4") + " " + Convert.ToHexString(p));
        switch (code)
        {
            case 0x0101: Send(code, 0x12, 0x34, 0x56, 0x78); break;
            case 0x0102: Send(code, 0x81, 0x08, 0x01, 0x01); break;
            case 0x0103: Send(code, 0x00, 0x00, 0x01, 0x02); break;
            case 0x0104: Send(code, 0x02, 0x0A, 0x01, 0x17); break;
            case 0x0105: Send(code, 0x00, 0x00, 0x01, 0x05); break;
            case 0x0201: Send(code, 0x00, 0x00, 19, (byte)(_attenuation >> 8), (byte)_attenuation); break;
            case 0x0203: Send(code, 0x00, 0xFF, 0x80, 0xFF, 0xE2, (byte)(_sensitivity >> 8), (byte)_sensitivity); break;
            case 0x0281: _attenuation = (ushort)(p[0] << 8 | p[1]); Send(code, 0x00); break;
            case 0x0283: _sensitivity = (sbyte)p[1]; Send(code, 0x00, (byte)(_sensitivity >> 8), (byte)_sensitivity); break;
            case 0x0282: Send(code, 0x00); break;
            case 0x0301: Console.WriteLine("rebooting"); break;
            case 0x0302: _heartBeatType = p[0]; _heartBeatInterval = p[1] << 8 | p[2]; Send(code, 0x00); break;
            case 0x0303: Send(code, 0x00); break;
            case 0x0320: _params.Clear(); _heartBeatType = 0; Send(code, 0x00); break;
            case 0x0330: _params[p[0] << 8 | p[1]] = p.Skip(3).Take(p[2]).ToArray(); Send(code, 0x00); break;
            case 0x5001: SendInventory(); break;
            case 0x5002:
                _cyclic = p[0] == 1;
                Send(code, 0x00);
                Send(0x9003, (byte)(_cyclic ? 0x10 : 0x00));
                break;
            case 0x9001: break;
        }
    }

    private bool ParamOn(int address)
    {
        return _params.TryGetValue(address, out var value) && value.Length > 0 && value[0] == 1;
    }

    private byte[] TagRecord(byte[] epc, byte rssi)
    {
        var record = new List<byte> { (byte)epc.Length };
        record.AddRange(epc);
        if (ParamOn(0x0002))
            record.AddRange(new byte[] { 0x02, rssi, 0x00 });
        if (ParamOn(0x0005))
            record.AddRange(new byte[] { 0x06, 0x0D, 0x35, 0xA4 });
        return record.ToArray();
    }

    private void SendInventory()
    {
        var payload = new List<byte> { 0x00, (byte)_tags.Count, 0x00 };
        foreach (var tag in _tags)
        {
            var record = TagRecord(tag.Epc, tag.Rssi);
            payload.Add((byte)(record.Length + 1));
            payload.Add(0x00);
            payload.AddRange(record);
        }
        Send(0x5001, payload.ToArray());
    }

    private void PushNotifications()
    {
        var lastHeartBeat = Environment.TickCount;
        while (!_closed)
        {
            Thread.Sleep(50);
            if (_heartBeatType != 0 && Environment.TickCount - lastHeartBeat >= _heartBeatInterval)
            {
                lastHeartBeat = Environment.TickCount;
                Send(0x9001, 0x00, (byte)(_cyclic ? 0x10 : 0x00));
            }
            if (_cyclic)
            {
                foreach (var tag in _tags)
                    Send(0x9002, new byte[] { 0x00 }.Concat(TagRecord(tag.Epc, tag.Rssi)).ToArray());
                Thread.Sleep(150);
            }
        }
    }

    private void Send(int code, params byte[] payload)
    {
        var frame = new List<byte> { (byte)'R', (byte)'F', (byte)'E', 0x01, (byte)(code >> 8), (byte)code, 0x02, (byte)payload.Length };
        if (payload.Length > 0)
        {
            frame.Add(0x03);
            frame.AddRange(payload);
        }
        frame.Add(0x04);
        frame.Add(frame.Aggregate((byte)0, (x, b) => (byte)(x ^ b)));
        lock (_writeLock)
        {
            try
            {
                _stream.Write(frame.ToArray(), 0, frame.Count);
                _stream.Flush();
            }
            catch (Exception)
            {
                _closed = true;
            }
        }
    }
}
