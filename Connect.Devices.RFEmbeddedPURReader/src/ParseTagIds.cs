/*
 * Decodes a run of tag records from a reader payload into TagInfo objects that carry the EPC, RSSI
 * and frequency. Parse moves one offset through the buffer. For each tag it skips perTagOffset
 * bytes, reads a length byte and that many EPC bytes, and builds the identifier through
 * EpcFactoryService. It then reads optional trailing fields.
 */
using System.Collections;
using Connect.Core.Tag;
using Connect.Tools;

namespace Connect.Devices.RFEmbeddedPURReader
{
    public static class ParseTagIds
    {
        public static void Parse(DataBuffer data, int idCount, int startOffset, int perTagOffset, out ArrayList identifiers)
        {
            identifiers = new ArrayList();
            int offs = startOffset;
            for (int n = 0; n < idCount; n++)
            {
                // Example: with start 0 and skip 1, the EPC length is read from byte 1 and a
                // 4-byte EPC fills bytes 2 to 5.
                offs += perTagOffset;
                var epcLen = data[offs++];
                IIdentifier id = EpcFactoryService.GetInstance().CreateEpc(data.GetContent(offs, epcLen));

                byte rssiQ = 0, rssiI = 0;
                uint freq = 0;
                offs += epcLen;
                // A 0x02 marker is followed by two RSSI bytes, Q then I. A 0x06 marker below is
                // followed by a three-byte frequency. When a marker is absent, that field stays 0.
                if (offs < data.Length && data[offs] == 0x02)
                {
                    rssiQ = data[offs + 1];
                    rssiI = data[offs + 2];
                    offs += 3;
                }

                if (offs < data.Length && data[offs] == 0x06)
                {
                    freq = data.GetUInt24(offs + 1);
                    offs += 4;
                }

                var tag = new TagInfo(id, rssiQ, rssiI, freq);
                identifiers.Add(tag);
            }
        }
    }

    public class TagInfo
    {
        public TagInfo(IIdentifier ident, byte rssiQ, byte rssiI, uint frequency)
        {
            Identifier = ident;
            RSSI_Q = rssiQ;
            RSSI_I = rssiI;
            Frequency = frequency;
        }

        public IIdentifier Identifier { get; private set; }
        public byte RSSI_Q { get; private set; }
        public byte RSSI_I { get; private set; }
        public uint Frequency { get; private set; }
    }
}
