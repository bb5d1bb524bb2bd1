/*
 * Builds the outgoing byte frame for a request: start marker, command tag and 16-bit code, length
 * tag and payload length, a data tag and payload only when the payload is non-empty, then a
 * checksum tag and checksum.
 */
using Connect.Core.IO.Protocol;
using Connect.Tools;

namespace Connect.Devices.RFEmbeddedPURReader
{
  public class RFEmbeddedRequest : ProtocolMessage
  {
    // Multi-byte payload fields go high byte first, the order the parser reads; DataBuffer writes
    // that order under LSBFirst.
    protected DataBuffer _payload = new DataBuffer(EEndianess.LSBFirst);
    private ECommand _command;

    public RFEmbeddedRequest(ECommand command) : base(EMessageType.Request)
    {
      _command = command;
    }

    public override byte[] RawData
    {
      get
      {
        DataBuffer db = new DataBuffer(Consts.StartBytes);
        db.AppendByte((byte)EKey.TagCommand);
        db.AppendUInt16((ushort)_command, EEndianess.LSBFirst);
        db.AppendByte((byte)EKey.TagLenght);
        db.AppendByte((byte)_payload.Length);

        if (_payload.Length > 0)
        {
          db.AppendByte((byte)EKey.TagData);
          db.AppendByteArray(_payload);
        }

        db.AppendByte((byte)EKey.TagChecksum);
        db.AppendByte(Checksum(db));

        return db;
      }
    }

    /// <summary>
    /// XORs every byte written so far, the checksum tag included; for example 0x10 and 0x20 give
    /// 0x30.
    /// </summary>
    private byte Checksum(DataBuffer src)
    {
      byte checksum = 0x00;

      for (int i = 0; i < src.Length; i++)
        checksum = (byte)(checksum ^ src[i]);

      return checksum;
    }
  }
}
