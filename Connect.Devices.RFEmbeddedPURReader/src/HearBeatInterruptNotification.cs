/*
 * Reads a heartbeat interrupt payload and takes the status from byte 0.
 */
using Connect.Tools;

namespace Connect.Devices.RFEmbeddedPURReader
{
    public class HearBeatInterruptNotification : RFEmbeddedNotification
    {
        public EStatus Status { get; private set; }
        public EReaderState ReaderState { get; private set; }

        public HearBeatInterruptNotification(DataBuffer data)
        {
            Status = (EStatus)data[0];
            // Byte 1 is read only when the payload is exactly two bytes long. Any other length
            // leaves ReaderState at its default, RFE_STATE_IDLE (0).
            if (data.Length == 2)
                ReaderState = (EReaderState) data[1];
        }
    }
}
