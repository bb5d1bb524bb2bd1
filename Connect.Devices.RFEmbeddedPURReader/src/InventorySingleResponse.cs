/*
 * Parses a single inventory reply. Byte 0 is the status, and any value other than success returns
 * early, leaving Identifiers null.
 */
using System.Collections;
using Connect.Tools;

namespace Connect.Devices.RFEmbeddedPURReader
{
    public class InventorySingleResponse : RFEmbeddedResponse
    {
        public EStatus Status { get; private set; }
        public ArrayList Identifiers { get; private set; }

        public InventorySingleResponse(DataBuffer data) : base(data)
        {
            Status = (EStatus)data[0];
            if (Status != EStatus.RFE_RET_SUCCESS)
                return;

            var tagCount = data[1];
            var flagsLen = data[2];

            ArrayList ids;

            // Byte 1 gives the tag count. Parsing starts at 3 and skips 2, so the first EPC length
            // is read from byte 5.
            ParseTagIds.Parse(data, tagCount, 3, 2, out ids);

            Identifiers = ids;
        }
    }
}
