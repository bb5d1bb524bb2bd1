/*
 * Holds one frequency as both a double and a rounded uint, with each setter refreshing the other
 * copy so both getters agree. Unit and band are plain tags that never rescale the value.
 */
using System;

namespace Connect.Tools.Standards
{
    public class Frequency : IFrequency
    {
        private double _frequencyDbl;
        private uint _frequencyInt;
        /// <summary>
        /// Both constructors overwrite these initial UHF and GHz values.
        /// </summary>
        private EFrequencyType _frequencyType = EFrequencyType.UHF;
        private EFrequencyUnit _frequencyUnit = EFrequencyUnit.GHz;

        public Frequency(double frequency, EFrequencyUnit frqUnit, EFrequencyType frqType)
        {
            _frequencyDbl = frequency;
            // Math.Round rounds halves to even, so 865.5 stores 866 and 866.5 also stores 866.
            // FrequencyDbl keeps the exact input.
            _frequencyInt = (uint)Math.Round(frequency);
            _frequencyUnit = frqUnit;
            _frequencyType = frqType;
        }

        public Frequency(uint frequency, EFrequencyUnit frqUnit, EFrequencyType frqType)
        {
            _frequencyDbl = frequency;
            _frequencyInt = frequency;
            _frequencyUnit = frqUnit;
            _frequencyType = frqType;
        }

        public uint FrequencyInt
        {
            get { return _frequencyInt; }
            set 
            { 
                // Writing the integer replaces the double too, so an earlier fraction such as
                // 865.3 is lost.
                _frequencyInt = value;
                _frequencyDbl = value;
            }
        }

        public double FrequencyDbl
        {
            get { return _frequencyDbl; }
            set 
            { 
                _frequencyDbl = value;
                _frequencyInt = (uint)Math.Round(value);
            } 
        }


        public EFrequencyType FrequencyType
        {
            get { return _frequencyType; }
            set { _frequencyType = value; }
        }

        public EFrequencyUnit FrequencyUnit
        {
            get { return _frequencyUnit; }
            set { _frequencyUnit = value; }
        }
    }
}
