using System;
using NurApiDotNet;

// Creates NurApi and runs a few of its calls; with the native stand-in the tags come from the
// file named by NURAPI_STUB_TAGS.
var api = new NurApi();
api.AccessorySensorChangedEvent += (s, e) => Console.WriteLine("sensor " + e.data.source + " changed");
api.TagTrackingChangeEvent += (s, e) => Console.WriteLine("tag tracking: " + e.changedTags.Count + " tag(s) changed");

api.TxLevel = 5;
Console.WriteLine("TX level " + api.TxLevel + ", antennas " + string.Join(",", api.EnabledAntennas));
Console.WriteLine("mode " + api.GetMode() + ", reflected power " + api.GetReflectedPowerValue(866900) + " dBm");
foreach (var channel in api.ScanChannels())
    Console.WriteLine("channel " + channel.freq + " kHz: RSSI " + channel.rssi);
foreach (var sensor in api.AccSensorEnumerate())
    Console.WriteLine("sensor " + sensor.source + " of type " + sensor.type);
api.AccSensorSetConfig(api.AccSensorGetConfig(1));
try
{
    api.CustomWriteTag(0xE2, 8, 3, 2, 0, false, 0, new byte[] { 0xCA, 0xFE });
    Console.WriteLine("wrote CAFE to the first tag's user memory");
}
catch (NurApiException e)
{
    Console.WriteLine(e.Message + " (no tags: set NURAPI_STUB_TAGS)");
}
