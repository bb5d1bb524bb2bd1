/*
 * Maps a receiver type to a receiver over the given stream: AsyncEvent gives the callback-driven
 * AsyncStreamReceiver, SyncPoll gives the polling SyncStreamReceiver, and any other value throws
 * NotSupportedException.
 */
using System;
using System.IO;

using Connect.Core.IO.StreamReceiver;

namespace Connect.Core.Windows.IO.StreamReceiver
{
  public class StreamReceiverFactory
  {
    public static AbstractStreamReceiver CreateStreamReceiver(EStreamReceiverType streamReceiverType, Stream stream)
    {
      switch (streamReceiverType)
      {
        case EStreamReceiverType.AsyncEvent:
          return new AsyncStreamReceiver(stream);
        case EStreamReceiverType.SyncPoll:
          return new SyncStreamReceiver(stream);
        default:
          throw new NotSupportedException("Stream type " + streamReceiverType + " is not supported yet!");
      }
    }
  }
}
