/*
 * Reads a reader state change interrupt by casting payload byte 0 to EReaderState, stored in the
 * Status field.
 */
using Connect.Tools;

namespace Connect.Devices.RFEmbeddedPURReader
{
    public class StateChangedInterruptNotification : RFEmbeddedNotification
    {
        public EReaderState Status;

        public StateChangedInterruptNotification(DataBuffer data)
        {
            Status = (EReaderState) data[0];
        }
    }
}
