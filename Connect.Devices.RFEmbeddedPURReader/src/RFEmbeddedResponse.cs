/*
 * Wraps reader responses: RFEmbeddedResponse stores the payload bytes unchanged, while
 * RFEmbeddedStatusResponse checks the first byte against EStatus, logs it, logs nonzero codes as
 * errors at info level and throws for codes EStatus does not define.
 */
using System;
using Connect.Core.IO.Protocol;
using Connect.Tools.Logging;

namespace Connect.Devices.RFEmbeddedPURReader
{
  /// <summary>
  /// Keeps the response bytes; subclasses decode them further.
  /// </summary>
  public class RFEmbeddedResponse : ProtocolMessage
  {
    protected ILog _logger = LogManager.GetLogger(typeof(RFEmbeddedResponse));

    [MessageResponseField]
    public byte[] ResponseData;
    
    public RFEmbeddedResponse(byte[] respData) : base(EMessageType.Response)
    {
      ResponseData = respData;
    }
  }

  public class RFEmbeddedStatusResponse : ProtocolMessage
  {
    protected ILog _logger = LogManager.GetLogger(typeof(RFEmbeddedResponse));

    public RFEmbeddedStatusResponse(byte[] respData) : base(EMessageType.Response)
    {
      // A null or empty array fails here before any check, since only the first byte is read.
      byte status = respData[0];

      if (Enum.IsDefined(typeof(EStatus), status))
      {
        _logger.Debug("Received return code " + ((EStatus)status));
        if (status != 0)
          _logger.Info("Received error " + ((EStatus)status) + " from " + this.GetType().Name + ".");
      }
      else
        throw new Exception("Return code " + status + " is unknown");
    }
  }
}
