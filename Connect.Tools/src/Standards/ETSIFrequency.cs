/*
 * Presents an ETSI channel as a UHF frequency in kHz. The enum's numeric value is the frequency,
 * so all three frequency properties return the same number. ToETSIChannel maps a kHz value back to
 * a channel only on an exact match.
 */
using System;

namespace Connect.Tools.Standards
{
    public class ETSIFrequency : IFrequency
    {
        public ETSIFrequency(EETSIChannel channel)
        {
            this.FrequencyUnit = EFrequencyUnit.kHz;
            this.FrequencyType = EFrequencyType.UHF;
            this.Channel = channel;
        }

        public EETSIChannel Channel { get; private set; }
        public EFrequencyType FrequencyType { get; private set; }
        public EFrequencyUnit FrequencyUnit { get; private set; }
        public uint Frequency { get { return (uint)this.Channel; } }
        public uint FrequencyInt { get { return (uint)this.Channel; } }
        public double FrequencyDbl { get { return (uint)this.Channel; } }

        /// <summary>
        /// 866300 gives Channel7MainFrequency, while 866250 and 0 both give Unknown.
        /// </summary>
        public static EETSIChannel ToETSIChannel(uint frequency)
        {
            if (Enum.IsDefined(typeof(EETSIChannel), frequency) == false)
            {
                return EETSIChannel.Unknown;
            }
            return (EETSIChannel)frequency;
        }
    }
}
