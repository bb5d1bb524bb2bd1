using System;

namespace Connect.Tools.Standards
{
    /// <summary>
    /// Describe the RSSI values with:
    /// The constructor value is the RSSI in dBm multiplied by 100 e.g. -80dbm = -8000
    /// RSSIValueInDBM shows the RSSI value in dBm
    /// RawRSSIValue shows the signed linear RSSI value
    /// </summary>
    public class RSSI
    {
        /// <summary>
        /// RSSI in dBm times 100, so -80.5 dBm is stored as -8050.
        /// </summary>
        private short rssiMult100;

        public RSSI(short rssiMult100)
        {
            this.rssiMult100 = rssiMult100;
            this.Rssi = (float)(rssiMult100 / 100.0);
        }

        public double RSSIValueInDBM
        {
            get { return this.rssiMult100 / 100.0; }
        }

        public double RawRSSIValue
        {
            get { return ToRAWRSSI(this.rssiMult100); }
        }

        public float Rssi { get; private set; }
        
        public static double ToRAWRSSI(short rssi)
        {
            // Sign-preserving 10^(|rssi|/1000). For example, -8000 gives -10^8 and 0 gives +1.
            return (rssi < 0 ? -1.0 : 1.0) * Math.Pow(10, Math.Abs(rssi) / 1000.0);
        }
    }
}
