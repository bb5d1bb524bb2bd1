/*
 * Marks a protocol message as a notification; it adds no data or behaviour.
 */
using Connect.Core.IO.Protocol;

namespace Connect.Devices.RFEmbeddedPURReader
{
  public class RFEmbeddedNotification : ProtocolMessage
  {
    public RFEmbeddedNotification() : base(EMessageType.Notify) {}
  }
}
