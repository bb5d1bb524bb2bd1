using System;
using Connect.Tools;

namespace Connect.Core.Tag
{
    /// <summary>
    /// An EPC as its bytes; ToString gives them in hex.
    /// </summary>
    public class Epc : IIdentifier
    {
        private byte[] _data;

        public Epc(byte[] data)
        {
            _data = data;
        }

        public virtual byte[] Data
        {
            get { return _data; }
        }

        public override string ToString()
        {
            return BinTools.GetHexString(Data);
        }
    }

    /// <summary>
    /// A 96-bit SGTIN (GS1 EPC tag data standard): header 0x30, filter, partition, company
    /// prefix, item reference and serial number. Data encodes the fields as they are now.
    /// </summary>
    public class Sgtin96 : Epc
    {
        // Bits of company prefix and item reference (with their digits) for each partition.
        private static readonly int[] CompanyBits = { 40, 37, 34, 30, 27, 24, 20 };
        private static readonly int[] CompanyDigits = { 12, 11, 10, 9, 8, 7, 6 };

        public Sgtin96(string hexEpc) : this(BinTools.GetBytesFromHexString(hexEpc))
        {
        }

        public Sgtin96(byte[] data) : base(data)
        {
            Header = (byte)BinTools.GetUInt64Bits(data, 0, 8);
            Filter = (byte)BinTools.GetUInt64Bits(data, 8, 3);
            Partition = (byte)BinTools.GetUInt64Bits(data, 11, 3);
            var companyBits = CompanyBits[Partition];
            CompanyPrefix = BinTools.GetUInt64Bits(data, 14, companyBits).ToString().PadLeft(CompanyDigits[Partition], '0');
            ItemReference = BinTools.GetUInt64Bits(data, 14 + companyBits, 44 - companyBits).ToString().PadLeft(13 - CompanyDigits[Partition], '0');
            SerialNumber = BinTools.GetUInt64Bits(data, 58, 38);
        }

        public byte Header { get; set; }
        public byte Filter { get; set; }
        public byte Partition { get; set; }
        public string CompanyPrefix { get; set; }
        public string ItemReference { get; set; }
        public ulong SerialNumber { get; set; }

        public override byte[] Data
        {
            get
            {
                var companyBits = CompanyBits[Partition];
                var bits = new[]
                {
                    Tuple.Create((ulong)Header, 8), Tuple.Create((ulong)Filter, 3), Tuple.Create((ulong)Partition, 3),
                    Tuple.Create(ulong.Parse(CompanyPrefix), companyBits), Tuple.Create(ulong.Parse(ItemReference), 44 - companyBits),
                    Tuple.Create(SerialNumber, 38),
                };
                var data = new byte[12];
                var position = 0;
                foreach (var part in bits)
                    for (var i = part.Item2 - 1; i >= 0; i--, position++)
                        if (((part.Item1 >> i) & 1) != 0)
                            data[position / 8] |= (byte)(0x80 >> (position % 8));
                return data;
            }
        }
    }

    /// <summary>
    /// Wraps raw EPC bytes: a 96-bit EPC with the SGTIN header becomes an Sgtin96.
    /// </summary>
    public class EpcFactoryService
    {
        private static readonly EpcFactoryService _instance = new EpcFactoryService();

        public static EpcFactoryService GetInstance()
        {
            return _instance;
        }

        public IIdentifier CreateEpc(byte[] epcBytes)
        {
            if (epcBytes.Length == 12 && epcBytes[0] == 0x30 && (epcBytes[1] >> 2 & 0x7) < 7)
                return new Sgtin96(epcBytes);
            return new Epc(epcBytes);
        }
    }
}
