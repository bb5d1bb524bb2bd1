/*
 * Drives the reader through the base reader's lifecycle. InitImpl builds the parser and command
 * dispatcher, ConnectImpl queries the module, and ActivateImpl starts a poller that runs inventory
 * rounds until DeactivateImpl disposes it. Every command goes through Request with one shared
 * timeout. Each reply's status then passes through Check, which turns an error status into a
 * DeviceException. Tag operations first select the tag by its identifier, then send a command that
 * carries no identifier of its own. The power level is cached here rather than read back from the
 * device.
 */
using System;
using System.Text;
using Connect.Core.Devices;
using Connect.Core.Devices.Configuration;
using Connect.Core.Devices.RfidDevice;
using Connect.Core.IO.Protocol;
using Connect.Core.Tag;
using Connect.Tools.Serialization;

namespace Connect.Devices.MTIRU888Reader
{
    /// <summary>
    /// The MTI RU-888 reader: on connect it reads the firmware id, which gives the device
    /// version and MTIRU888Consts.Version (major * 10000 + minor * 100 + build), and the hardware
    /// id, which tells a Leo module. While active it polls inventory rounds and reports each tag.
    /// The HID ids are MTIRU888Consts' vend1/prod1 and vend2/prod2.
    /// </summary>
    [Device("MTI RU-888 Reader")]
    [HIDTransport("10C4_82CD MTI RU-888;1325_C029 MTI RU-888")]
    public class MTIRU888Reader : AbstractEpcGen2Reader
    {
        /// <summary>
        /// Created in InitImpl; ConnectImpl later sets its isLeo flag from the hardware id.
        /// </summary>
        private MTIRU888Parser _parser;
        /// <summary>
        /// Non-null only between ActivateImpl and DeactivateImpl.
        /// </summary>
        private DevicePoller _poller;
        /// <summary>
        /// Last power level the device accepted; it stays 0 until a set succeeds, and
        /// GetRFPowerImpl returns it without asking the device.
        /// </summary>
        private short _power;

        public MTIRU888Reader()
        {
        }

        /// <summary>
        /// Read only when ActivateImpl creates the poller, so a change takes effect at the next
        /// activation.
        /// </summary>
        [DeviceProperty("PollInterval", "Timing", "Time between inventory rounds (ms).", "200", DevicePropertyVisibility.Read_Write)]
        public SerializableTimeSpan PollInterval { get; set; }

        protected override void InitImpl()
        {
            _parser = new MTIRU888Parser();
            CreateCommandDispatcher(_parser, "MTIRU888");
        }

        protected override void ConnectImpl()
        {
            var firmware = DeviceInformation(MTIRU888DeviceInformationType.FirmwareId);
            // Packs the first three firmware bytes into one number: firmware 1, 2, 3 gives 10203
            // and the version text "1.2.3". The id must hold at least three bytes. The value is
            // static, so every reader instance shares it.
            MTIRU888Consts.Version = firmware[0] * 10000 + firmware[1] * 100 + firmware[2];
            SetDeviceVersion(firmware[0] + "." + firmware[1] + "." + firmware[2]);
            var hardware = Encoding.ASCII.GetString(DeviceInformation(MTIRU888DeviceInformationType.HardwareId));
            // Case-insensitive search in the ASCII hardware id, so an id such as "RU-888 leo" also
            // counts as a Leo module.
            _parser.isLeo = hardware.IndexOf("LEO", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        protected override void ActivateImpl()
        {
            _poller = new DevicePoller(PollInventory, PollInterval);
            _poller.Start();
        }

        protected override void DeactivateImpl()
        {
            // Lets DeactivateImpl run without a prior activation, or twice in a row.
            if (_poller != null)
                _poller.Dispose();
            _poller = null;
        }

        protected override void DisconnectImpl()
        {
        }

        protected override void ResetImpl()
        {
            throw new NotSupportedException("The RU-888 has no reset command.");
        }

        protected override void CheckRFPowerValidityImpl(short power)
        {
            // SetRFPowerImpl casts to byte, so without this range check a level such as 300 would
            // be sent as 44.
            if (power < 0 || power > byte.MaxValue)
                throw new DeviceException("The power level must lie between 0 and 255.");
        }

        protected override void SetRFPowerImpl(short power)
        {
            var response = (MTIRU888RFID_AntennaPortSetPowerLevelResponse)Request(new MTIRU888RFID_AntennaPortSetPowerLevelRequest((byte)power));
            Check(response.ResponseCode);
            // Cached only after Check passes, so a rejected level leaves the previous value in
            // place.
            _power = power;
        }

        protected override short GetRFPowerImpl()
        {
            return _power;
        }

        protected override void SetRFPowerImpl(int internalId, short power)
        {
            // The reader keeps one power level for all antennas; the antenna id is ignored.
            SetRFPowerImpl(power);
        }

        protected override short GetRFPowerImpl(int internalId)
        {
            return GetRFPowerImpl();
        }

        protected override bool ProbeAntennaConnectionStatusImpl(int internalId)
        {
            // Reports every antenna as connected without asking the device.
            return true;
        }

        /// <summary>
        /// Writes the tag's Data to its user memory from word 0.
        /// </summary>
        protected override void StoreImpl(ITag tag)
        {
            Write(tag, EpcMemoryBank.User, 0, tag.Data);
        }

        protected override void LockImpl(ITag tag, EpcLockSpec lockSpec)
        {
            // Lock, kill and the writes carry no tag identifier, so each of them selects its tag
            // first.
            Select(tag);
            var response = (MTIRU888RFID_18K6CTagLockResponse)Request(new MTIRU888RFID_18K6CTagLockRequest(null, lockSpec.Action, lockSpec.Target));
            Check(response.Status);
        }

        protected override void KillImpl(ITag tag, byte[] killPassword)
        {
            Select(tag);
            var response = (MTIRU888RFID_18K6CTagKillResponse)Request(new MTIRU888RFID_18K6CTagKillRequest(killPassword));
            Check(response.Status);
        }

        protected override void StoreAccessPasswordImpl(ITag tag, byte[] accessPassword)
        {
            // Gen2 reserved memory holds the kill password at word 0 and the access password at
            // word 2; StoreKillPasswordImpl and this call pass those addresses.
            Write(tag, EpcMemoryBank.Reserved, 2, accessPassword);
        }

        protected override void StoreKillPasswordImpl(ITag tag, byte[] killPassword)
        {
            Write(tag, EpcMemoryBank.Reserved, 0, killPassword);
        }

        private void PollInventory()
        {
            // TagsFound counts the tags still to fetch. A first reply with 2 followed by replies
            // with 1 and then 0 reports three tags after two NextTag requests. A reply with no
            // tag, from an error status or an empty EPC, also ends the round.
            var response = (MTIRU888RFID_18K6CTagInventoryRSSIResponse)Request(new MTIRU888RFID_18K6CTagInventoryRSSIRequest(MTIRU888InventoryMethod.StartInventoryRound));
            while (response.Tag != null)
            {
                TagSeen(typeof(DataModelTag), ETransponderType.Gen2, response.Tag, 0, new Quality(1, response.RSSI, DateTime.Now), null);
                // Checked after reporting, so the round's last tag is still reported.
                if (response.TagsFound == 0)
                    break;
                response = (MTIRU888RFID_18K6CTagInventoryRSSIResponse)Request(new MTIRU888RFID_18K6CTagInventoryRSSIRequest(MTIRU888InventoryMethod.NextTag));
            }
        }

        private byte[] DeviceInformation(MTIRU888DeviceInformationType type)
        {
            // Serves ConnectImpl's firmware and hardware queries; an error status throws before
            // any bytes are returned.
            var response = (MTIRU888GetDeviceInformationResponse)Request(new MTIRU888GetDeviceInformationRequest(type));
            Check((byte)response.Status);
            return response.DeviceInformation;
        }

        private void Select(ITag tag)
        {
            var response = (MTIRU888RFID_18K6CTagSelectResponse)Request(new MTIRU888RFID_18K6CTagSelectRequest(tag.Identifier.Data));
            Check(response.ErrorCode);
        }

        private void Write(ITag tag, EpcMemoryBank bank, byte address, byte[] data)
        {
            Select(tag);
            var response = (MTIRU888RFID_18K6CTagWriteResponse)Request(new MTIRU888RFID_18K6CTagWriteRequest(bank, address, null, data));
            Check(response.ResponseCode);
        }

        private ProtocolMessage Request(ProtocolMessage request)
        {
            // Every command shares this 500 ms timeout.
            return SendDeviceRequest(request, 500);
        }

        /// <summary>
        /// A reply's error status becomes a DeviceException with the module's error text.
        /// </summary>
        private static void Check(byte status)
        {
            if (MTIRU888Error.Instance.IsError((EMTIError)status))
                throw new DeviceException(MTIRU888Error.Instance.GetErrorDescription((EMTIError)status));
        }
    }
}
