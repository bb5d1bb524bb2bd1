/*
 * Builds the outgoing byte frame for a command message: start marker, command tag and 16-bit code,
 * length tag and payload length byte, an optional data tag with the payload, then a checksum tag
 * and a checksum that XORs every byte before it.
 */
using Connect.Core.IO.Protocol;
using Connect.Tools;

namespace Connect.Devices.RFEmbeddedPURReader
{
  public class RFEmbeddedMessage : ProtocolMessage
  {
    protected DataBuffer _payload = new DataBuffer();
    private ECommand _command;

    public RFEmbeddedMessage(ECommand command) : base(EMessageType.Command)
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
    /// XORs every byte written so far, the checksum tag included; for example 0x01 and 0x03 give
    /// 0x02.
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
