using System;
using Connect.Core.DataModel;

namespace Connect.Core.Tag
{
    /// <summary>
    /// What identifies a tag: its EPC bytes.
    /// </summary>
    public interface IIdentifier
    {
        byte[] Data { get; }
    }

    public enum ETransponderType
    {
        Gen2,
    }

    /// <summary>
    /// Gen2 memory banks.
    /// </summary>
    public enum EpcMemoryBank
    {
        Reserved = 0,
        EPC = 1,
        TID = 2,
        User = 3,
    }

    /// <summary>
    /// A tag a reader has seen. Data is the content of its user memory, laid out by DataModel,
    /// that Store writes.
    /// </summary>
    public interface ITag
    {
        IIdentifier Identifier { get; set; }
        ETransponderType TransponderType { get; set; }
        IDataModel DataModel { get; set; }
        byte[] Data { get; set; }
    }

    /// <summary>
    /// A tag whose memory is laid out by a data model.
    /// </summary>
    public class DataModelTag : ITag
    {
        public IIdentifier Identifier { get; set; }
        public ETransponderType TransponderType { get; set; }
        public IDataModel DataModel { get; set; }
        public byte[] Data { get; set; }
    }

    /// <summary>
    /// How well a tag was read: the read count, the RSSI and when.
    /// </summary>
    public class Quality
    {
        public Quality(int readCount, int rssi, DateTime timestamp)
        {
            ReadCount = readCount;
            Rssi = rssi;
            Timestamp = timestamp;
        }

        public int ReadCount { get; private set; }
        public int Rssi { get; private set; }
        public DateTime Timestamp { get; private set; }
    }

    /// <summary>
    /// A Gen2 lock: Target is 0 kill password, 1 access password, 2 EPC, 3 TID, 4 User;
    /// Action is 0 unlock, 1 permanent unlock, 2 lock, 3 permanent lock.
    /// </summary>
    public class EpcLockSpec
    {
        public byte Target { get; set; }
        public byte Action { get; set; }
    }
}
