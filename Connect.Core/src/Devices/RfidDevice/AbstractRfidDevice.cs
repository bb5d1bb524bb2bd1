/*
 * Base of RFID readers, built on AbstractDevice. A subclass reports each read through TagSeen,
 * which builds the tag with the CreateTag delegate when one is set, or else with CreateTagImpl,
 * then logs it and raises TagReported. RF power is kept in a field while the reader is not
 * connected; while it is connected, the value is passed to the abstract Impl methods. Store, Lock
 * and Kill forward to abstract Impl methods, and the capability properties give defaults that
 * subclasses can override.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Connect.Core.DataModel;
using Connect.Core.Devices.Configuration;
using Connect.Core.Tag;
using Connect.Tools.Logging;

namespace Connect.Core.Devices.RfidDevice
{
    /// <summary>
    /// Creates the tag object for a tag a reader has seen.
    /// </summary>
    public delegate ITag CreateTagHandler(Type tagType, ETransponderType transponderType, IIdentifier identifier, object customData);

    /// <summary>
    /// How a reader's RF power is set.
    /// </summary>
    public enum ERFPowerAdjustMode
    {
        PowerLevel,
    }

    /// <summary>
    /// A tag a reader has seen, with the antenna and the read's quality (RSSI).
    /// </summary>
    public class TagSeenEventArgs : EventArgs
    {
        public TagSeenEventArgs(ITag tag, int antenna, Quality quality)
        {
            Tag = tag;
            Antenna = antenna;
            Quality = quality;
        }

        public ITag Tag { get; private set; }
        public int Antenna { get; private set; }
        public Quality Quality { get; private set; }
    }

    /// <summary>
    /// An RFID reader: RF power, tag operations and the reporting of the tags it sees.
    /// </summary>
    public abstract class AbstractRfidDevice : AbstractDevice
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(AbstractRfidDevice));
        /// <summary>
        /// Nothing in this class adds to the list. Subclasses can fill it, and outside code sees it
        /// only as a read-only sequence through AntennaSourceConfigurations.
        /// </summary>
        protected readonly List<AntennaSourceConfiguration> _antennaSourceConfigurations = new List<AntennaSourceConfiguration>();
        /// <summary>
        /// Holds the last value set. While not connected, the RFPower getter returns it.
        /// </summary>
        private short _rfPower;

        /// <summary>
        /// Raised for every tag the reader reports.
        /// </summary>
        public event EventHandler<TagSeenEventArgs> TagReported;

        /// <summary>
        /// XmlIgnore leaves these runtime-only members out of the XML form of the device.
        /// </summary>
        [XmlIgnore]
        public IEnumerable<AntennaSourceConfiguration> AntennaSourceConfigurations
        {
            get { return _antennaSourceConfigurations; }
        }

        [XmlIgnore]
        public IDataModel DataModel { get; set; }

        [XmlIgnore]
        public CreateTagHandler CreateTag { get; set; }

        /// <summary>
        /// Kept while not connected; once connected it is read from and written to the reader.
        /// </summary>
        public virtual short RFPower
        {
            // While connected, each read asks the reader, so the result can differ from the last
            // value set.
            get { return IsConnected ? GetRFPowerImpl() : _rfPower; }
            set
            {
                // The validity check runs only while connected. A value set while not connected is
                // stored without any check.
                if (IsConnected)
                {
                    // If the check throws, the set stops here and the stored value keeps its old
                    // value.
                    CheckRFPowerValidityImpl(value);
                    SetRFPowerImpl(value);
                }
                // The stored value is updated in both branches, so the last set value is still
                // there after a disconnect.
                _rfPower = value;
            }
        }

        public virtual ETransponderType[] SupportedTransponderTypes
        {
            // Builds a new array on every call, so a caller's changes to it are not kept.
            get { return new[] { ETransponderType.Gen2 }; }
        }

        public virtual bool AntennaIsHotPluggable
        {
            get { return false; }
        }

        public virtual ERFPowerAdjustMode RFPowerAdjustMode
        {
            get { return ERFPowerAdjustMode.PowerLevel; }
        }

        public virtual bool CanProbeAntennaConnectionStatus
        {
            get { return false; }
        }

        public virtual bool Requires32Bit
        {
            get { return false; }
        }

        public virtual bool CanLock
        {
            get { return false; }
        }

        public virtual bool CanKill
        {
            get { return false; }
        }

        protected virtual string PowerUnit
        {
            get { return "dBm"; }
        }

        protected virtual Type[] SupportedTagInterfaces
        {
            get { return new[] { typeof(ITag) }; }
        }

        public void Store(ITag tag)
        {
            StoreImpl(tag);
        }

        public void Lock(ITag tag, EpcLockSpec lockSpec)
        {
            LockImpl(tag, lockSpec);
        }

        public void Kill(ITag tag, byte[] killPassword)
        {
            KillImpl(tag, killPassword);
        }

        protected abstract void CheckRFPowerValidityImpl(short power);
        protected abstract void SetRFPowerImpl(short power);
        protected abstract short GetRFPowerImpl();
        protected abstract void SetRFPowerImpl(int internalId, short power);
        protected abstract short GetRFPowerImpl(int internalId);
        protected abstract bool ProbeAntennaConnectionStatusImpl(int internalId);
        protected abstract void StoreImpl(ITag tag);
        protected abstract void LockImpl(ITag tag, EpcLockSpec lockSpec);
        protected abstract void KillImpl(ITag tag, byte[] killPassword);
        protected abstract void StoreAccessPasswordImpl(ITag tag, byte[] accessPassword);
        protected abstract void StoreKillPasswordImpl(ITag tag, byte[] killPassword);

        /// <summary>
        /// Reports a tag the reader has seen: creates the tag (through CreateTag when set), logs
        /// it and raises TagReported.
        /// </summary>
        protected ITag TagSeen(Type tagType, ETransponderType transponderType, IIdentifier identifier, int antenna,
                               Quality quality, object customData)
        {
            // The delegate receives customData but not DataModel. The default path gets DataModel
            // and drops customData.
            var tag = CreateTag != null
                          ? CreateTag(tagType, transponderType, identifier, customData)
                          : CreateTagImpl(tagType, transponderType, identifier, DataModel);
            // A null tag ends the report here: nothing is logged, no event is raised, and the
            // caller gets null.
            if (tag == null)
                return null;
            _logger.Info("Tag seen by " + Name + ": EPC " + identifier + ", RSSI " + quality.Rssi);
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot cause a null call.
            var handler = TagReported;
            if (handler != null)
                handler(this, new TagSeenEventArgs(tag, antenna, quality));
            return tag;
        }

        protected virtual ITag CreateTagImpl(Type tagType, ETransponderType transponderType, IIdentifier identifier, IDataModel dataModel)
        {
            // tagType needs a public parameterless constructor and must implement ITag. Otherwise
            // Activator throws, or the cast throws InvalidCastException.
            var tag = (ITag)Activator.CreateInstance(tagType);
            tag.Identifier = identifier;
            tag.TransponderType = transponderType;
            tag.DataModel = dataModel;
            return tag;
        }
    }

    /// <summary>
    /// The base of EPC Class 1 Gen 2 readers.
    /// </summary>
    public abstract class AbstractEpcGen2Reader : AbstractRfidDevice
    {
    }
}
