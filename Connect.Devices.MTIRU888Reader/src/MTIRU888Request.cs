using Connect.Core.IO.Protocol;
using Connect.Tools;

namespace Connect.Devices.MTIRU888Reader
{
	/// <summary>
	/// Base class for all MTIRU888 requests.
	/// </summary>
	internal class MTIRU888Request : ProtocolMessage
	{
		[MessageRequestField]
		private MTIRU888Command cmd;
		[MessageRequestField]
		protected DataBuffer data = new DataBuffer();

		/// <summary>
		/// The command doubles as the Marker, so the reply can be matched to its request.
		/// </summary>
		public MTIRU888Request(MTIRU888Command cmd)
			: base(EMessageType.Request)
		{
			this.cmd = cmd;
			Marker = cmd;
		}

		/// <summary>
		/// Returns the raw data of the request.
		/// </summary>
		public override byte[] RawData
		{
			get
			{
				DataBuffer buffer = new DataBuffer();
				buffer.AppendByte((byte)cmd);
				if (data.Length > 0)
				{
					buffer.AppendByte((byte)(data.Length + 2));
					buffer.AppendByteArray(data.Content);
				}
				else
					buffer.AppendByte(0x02);

				return buffer.Content;
			}
		}
	}
}
