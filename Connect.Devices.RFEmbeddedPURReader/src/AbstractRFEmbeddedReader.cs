/*
 * Drives an RFEmbedded reader over a binary command protocol. InitImpl registers the parser and
 * the tag factory. ConnectImpl stops any running inventory and heartbeats, optionally restores
 * factory defaults, starts a background notification thread, then reads the version and serial
 * number and writes the radio, sensitivity, heartbeat, reporting, power-save and algorithm
 * settings in that order. Activation powers the antenna and either starts cyclic inventory on the
 * device, whose reports arrive on the notification thread, or a poller that requests single
 * inventories; both paths end in HandleTagInfos. The notification thread also timestamps the
 * heartbeats that ProbeConnectionStatus checks.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Threading;
using System.ComponentModel;

using Connect.Core.Communication;
using Connect.Core.Devices;
using Connect.Core.Devices.Configuration;
using Connect.Core.Devices.RfidDevice;
using Connect.Core.IO;
using Connect.Core.Tag;
using Connect.Core.IO.Protocol;
using Connect.Tools.Logging;
using Connect.Tools.Serialization;




namespace Connect.Devices.RFEmbeddedPURReader
{
    public abstract class AbstractRFEmbeddedReader : AbstractEpcGen2Reader
    {
        private ILog _logger = LogManager.GetLogger(typeof(AbstractRFEmbeddedReader));

        /// <summary>
        /// Filled by GetSerialNumber during ConnectImpl; SerialNumber returns null until a connect
        /// has run.
        /// </summary>
        private string _serialNumber = null;

        /// <summary>
        /// Non-null once started; StartNotificationHandler uses this to avoid starting a second
        /// thread, and StopNotificationHandler clears it.
        /// </summary>
        private Thread _notificationHandler = null;
        /// <summary>
        /// Set by NotificationHandler as its last step, and waited on by StopNotificationHandler.
        /// </summary>
        private AutoResetEvent _notificationHandlerFinished = new AutoResetEvent(false);
        /// <summary>
        /// Checked by the handler loop on each pass; because each receive waits at most 50 ms,
        /// setting it ends the loop shortly after.
        /// </summary>
        private bool _exitNotificationHandler = false;

        /// <summary>
        /// Milliseconds StopNotificationHandler waits for a clean exit before it aborts the thread.
        /// </summary>
        private int _notificationHandlerFinishedTimeout = 1000;

        /// <summary>
        /// Environment.TickCount of the last heartbeat notification. It is written by the
        /// notification thread and read by ProbeConnectionStatus.
        /// </summary>
        private int _lastHeartBeat = 0;

        /// <summary>
        /// Created on each activation in polling mode and set back to null on deactivation.
        /// </summary>
        private DevicePoller _tagPoller = null;

        private SerializableTimeSpan _tagPollInterval;

        /// <summary>
        /// The attenuation last sent by SetRFPowerImpl: this reader's power is its attenuation.
        /// </summary>
        protected byte _attenuation = 0;

        protected AbstractRFEmbeddedReader()
        {

        }

        #region Events
        public event EventHandler<ReaderStateChangedEventArgs> ReaderStateChanged;
        #endregion



        /// <summary>
        /// Read once per connect by SetSensitivity, which checks it against the device limits and
        /// sends it cast to sbyte.
        /// </summary>
        public abstract short ReaderSensitivity
        {
            get;
            set;
        }

        public override EProtocolFormat ProtocolFormat
        {
            get { return EProtocolFormat.Binary; }
        }

        public override EProtocolLogtype ProtocolLogtype
        {
            get { return EProtocolLogtype.Full; }
        }


        [DevicePropertyAttribute( Visibility = DevicePropertyVisibility.Visible )]
        public override short RFPower
        {
            get { return base.RFPower; }
            set { base.RFPower = value; }
        }

        [DevicePropertyAttribute( DisplayName = "HoppingMode", DefaultString = "STATIC_UP", Description = "The selection how the frequencies are selected", Visibility = DevicePropertyVisibility.Read_Write, Category = "Radio Frequency" )]
        public EHoppingMode HoppingMode
        {
            get;
            set;
        }

        [DevicePropertyAttribute( DisplayName = "EnableETSIChannel04", DefaultString = "True", Description = "Enables the ETSI channel 4 (865700 kHz).", Visibility = DevicePropertyVisibility.Read_Write, Category = "Radio Frequency" )]
        public bool EnableETSIChannel04
        {
            get;
            set;
        }

        [DevicePropertyAttribute( DisplayName = "EnableETSIChannel07", DefaultString = "True", Description = "Enables the ETSI channel 7 (866300 kHz).", Visibility = DevicePropertyVisibility.Read_Write, Category = "Radio Frequency" )]
        public bool EnableETSIChannel07
        {
            get;
            set;
        }

        [DevicePropertyAttribute( DisplayName = "EnableETSIChannel10", DefaultString = "True", Description = "Enables the ETSI channel 10 (866900 kHz).", Visibility = DevicePropertyVisibility.Read_Write, Category = "Radio Frequency" )]
        public bool EnableETSIChannel10
        {
            get;
            set;
        }

        [DevicePropertyAttribute( DisplayName = "EnableETSIChannel13", DefaultString = "False", Description = "Enables the ETSI channel 13 (867500 kHz).", Visibility = DevicePropertyVisibility.Read_Write, Category = "Radio Frequency" )]
        public bool EnableETSIChannel13
        {
            get;
            set;
        }

        [DevicePropertyAttribute( DisplayName = "HeartBeatType", DefaultString = "HEARBEAT_OFF", Description = "Sets the type of heartbeat.", Visibility = DevicePropertyVisibility.Read_Write, Category = "Device" )]
        public EHeartBeatType HeartBeatType
        {
            get;
            set;
        }

        /// <summary>
        /// Its Value goes into both the heartbeat-off request in StopHeartBeats and the configured
        /// request in SetHeartBeat, so it is read on every connect even when heartbeats are off.
        /// </summary>
        [DevicePropertyAttribute( DisplayName = "Heart Beat Interval", DefaultString = "0.500", Description = "Sets the heartbeat interval in ms.", Visibility = DevicePropertyVisibility.Read_Write, Category = "Device" )]
        public SerializableTimeSpan HeartBeatInterval
        {
            get;
            set;
        }

        [DevicePropertyAttribute( DisplayName = "Restore Factory Defaults On Startup", DefaultString = "True", Description = "Defines if the factory defaults are written on startup.", Visibility = DevicePropertyVisibility.Read_Write, Category = "Device" )]
        public bool RestoreFactoryDefaultsOnStartup
        {
            get;
            set;
        }

        /// <summary>
        /// ActivateImpl and DeactivateImpl each branch on the current value. It should stay
        /// unchanged while the reader is active, or deactivation stops the wrong mechanism.
        /// </summary>
        [DevicePropertyAttribute( "Reader Inventory Mode", "Reader", "Defines the reader mode of inventory.", "Autonomous", Visibility = DevicePropertyVisibility.Read_Write )]
        public EReaderInventoryMode ReaderInventoryMode
        {
            get;
            set;
        }

        /// <summary>
        /// Cast straight to one byte in SetInventoryAlgorithm, so the enum's numeric values are
        /// what the device receives.
        /// </summary>
        [DevicePropertyAttribute( DisplayName = "Inventory Algorithm", DefaultString = "Gen2StandardMultiTag", Description = "Defines the inventory algorithm.", Visibility = DevicePropertyVisibility.Read_Write )]
        public EInventoryAlgorithm InventoryAlgorithm
        {
            get;
            set;
        }

        [DevicePropertyAttribute( "Enable Power Save", "Radio Power", "Enables a power save mode where the RF power is turned off after a single inventory round.", "True", Visibility = DevicePropertyVisibility.Read_Write )]
        public bool EnablePowerSave
        {
            get;
            set;
        }

        /// <summary>
        /// Sent by SetPowerSave as two bytes, high byte first.
        /// </summary>
        [DevicePropertyAttribute( "Power Save Sleep Time", "Radio Power", "The sleep time after the inventory round in ms.", "250", Visibility = DevicePropertyVisibility.Read_Write )]
        public ushort SleepTime
        {
            get;
            set;
        }

        /// <summary>
        /// Read only when StartTagPoller builds the poller, so a change takes effect at the next
        /// activation.
        /// </summary>
        [DevicePropertyAttribute( "PollInterval", "Timing", "Time interval to wait between tag poll commands.", "100", DevicePropertyVisibility.Read_Write )]
        public SerializableTimeSpan PollInterval
        {
            get { return _tagPollInterval; }
            set { _tagPollInterval = value; }
        }
        
        [DevicePropertyAttribute( "EnableRSSI", "Reader", "Enables sending of RSSI value of the tag.", "True", DevicePropertyVisibility.Read_Write )]
        public bool EnableRSSIReporting
        {
            get;
            set;
        }

        [DevicePropertyAttribute( "Enable Frequency Reporting", "Reader", "Enables sending of the frequency where the tag has been reported.", "False", DevicePropertyVisibility.Read_Write )]
        public bool EnableFrequencyReporting
        {
            get;
            set;
        }

        protected override void InitImpl()
        {
            base.InitImpl();

            // NotificationHandler later reads notifications from the dispatcher created here, so
            // InitImpl must run before ConnectImpl.
            this.CreateCommandDispatcher( new RFEmbeddedParser(), "RFEmbedded" );

            // Routes tag creation through CreateTagHandler, which turns a creation error into a
            // logged warning and a null tag.
            this.CreateTag = CreateTagHandler;
        }

        protected override void ConnectImpl()
        {
            // Seeds the heartbeat timestamp so that a probe made soon after connecting measures
            // from connect time rather than from zero.
            _lastHeartBeat = Environment.TickCount;

            // A failure in StopInventory is only logged. A failure in StopHeartBeats propagates
            // and aborts the connect.
            StopInventory();
            StopHeartBeats();


            // Runs before any setting is written, so the settings that follow are applied on top
            // of the restored defaults.
            if( RestoreFactoryDefaultsOnStartup )
            {
                RestoreFactorySettings();
            }

            // Started before SetHeartBeat enables heartbeats, so heartbeat notifications are
            // already being read and, in duplex modes, answered.
            StartNotificationHandler();

            SetDeviceVersion();

            GetSerialNumber();

            SetHoppingMode();

            SetSensitivity();

            SetHeartBeat();

            SetReportingParameters();

            SetPowerSave();

            SetInventoryAlgorithm();
        }

        /// <summary>
        /// Writes a three-byte parameter: the enable flag as 1 or 0, then SleepTime big-endian. For
        /// example, enabled with 250 ms gives 01 00 FA, and 1000 ms gives 01 03 E8.
        /// </summary>
        private void SetPowerSave()
        {
            EPUR_ADDR address = EPUR_ADDR.Power_Safe_Settings;

            byte[] payload = new byte[3];
            payload[ 0 ] = (byte)( ( this.EnablePowerSave ) ? 1 : 0 );
            payload[ 1 ] = (byte)( (this.SleepTime >> 8) & 0xFF );
            payload[ 2 ] = (byte)( this.SleepTime & 0xFF );

            SetParamResponse response = (SetParamResponse) this.SendDeviceRequest( new SetParamRequest( address, payload ) );
        }

        private void SetInventoryAlgorithm()
        {
            EPUR_ADDR address = EPUR_ADDR.Inventory_Mode;

            byte[] payload = new byte[1];
            payload[ 0 ] = (byte)this.InventoryAlgorithm;

            SetParamResponse response = (SetParamResponse) this.SendDeviceRequest( new SetParamRequest( address, payload ) );
        }

        /// <summary>
        /// A failure to switch the antenna on is only logged, and inventory is started anyway. An
        /// error starting cyclic inventory propagates to the caller.
        /// </summary>
        protected override void ActivateImpl()
        {
            try
            {
                SetAntennaPowerResponse response = (SetAntennaPowerResponse) this.SendDeviceRequest( new SetAntennaPowerRequest( EAntennaMode.On ), 500 );
            }
            catch( Exception ex )
            {
                _logger.Warn( "Error turning on antenna power", ex );
            }

            // In autonomous mode the device reports tags by itself through
            // InventoryCyclicInterruptNotification; otherwise the host drives single inventories
            // through the poller.
            if( this.ReaderInventoryMode == EReaderInventoryMode.Autonomous )
            {
                InventoryCyclicResponse response = (InventoryCyclicResponse) this.SendDeviceRequest( new InventoryCyclicRequest( EInventory.On ), 500 );
            }
            else
            {
                StartTagPoller();
            }
        }

        /// <summary>
        /// Reverses ActivateImpl: tag reporting is stopped first, then the antenna is switched off,
        /// and an antenna failure is only logged.
        /// </summary>
        protected override void DeactivateImpl()
        {
            if( this.ReaderInventoryMode == EReaderInventoryMode.Autonomous )
            {
                StopInventory();
            }
            else
            {
                StopTagPoller();
            }

            try
            {
                SetAntennaPowerResponse response = (SetAntennaPowerResponse) this.SendDeviceRequest( new SetAntennaPowerRequest( EAntennaMode.Off ), 500 );
            }
            catch( Exception ex )
            {
                _logger.Warn( "Error turning off antenna power", ex );
            }
        }

        /// <summary>
        /// Only the notification thread is stopped here; inventory and antenna are handled by
        /// DeactivateImpl.
        /// </summary>
        protected override void DisconnectImpl()
        {
            StopNotificationHandler();
        }

        protected override void DisposeImpl()
        {
            base.DisposeImpl();
        }

        protected override void ResetImpl()
        {
            // Sent as a message rather than a request, so no response is read after the reboot
            // command.
            SendDeviceMessage( new RebootMessage() );
        }

        protected override void CheckRFPowerValidityImpl( short power )
        {
        }

        protected override void SetRFPowerImpl( int internalId, short power )
        {
        }

        protected override short GetRFPowerImpl( int internalId )
        {
            throw new NotImplementedException( "This method is not implemented" );
        }

        /// <summary>
        /// Reports the device's current attenuation as the power, matching how SetRFPowerImpl
        /// writes it.
        /// </summary>
        protected override short GetRFPowerImpl()
        {
            GetAttenuationResponse response = (GetAttenuationResponse) this.SendDeviceRequest( new GetAttenuationRequest(), 500 );

            return (short) response.CurrentAttenuation;
        }

        /// <summary>
        /// Reads the limits first, then writes the power as the attenuation. A value above
        /// MaxAttenuation throws before anything is sent.
        /// </summary>
        protected override void SetRFPowerImpl( short power )
        {
            // The limits are fetched on every call, which costs an extra round trip before the
            // write.
            GetAttenuationResponse limits = (GetAttenuationResponse) this.SendDeviceRequest( new GetAttenuationRequest(), 500 );

            if( power > limits.MaxAttenuation )
            {
                throw new DeviceException( "The attenuation value must not exceed " + limits.MaxAttenuation + " dBm." );
            }

            // For example, with a MaxAttenuation of 19, a power of 10 is stored and sent as
            // attenuation 10, while 25 throws before anything is written.
            _attenuation = (byte) power;

            SetAttenuationResponse response = (SetAttenuationResponse) this.SendDeviceRequest( new SetAttenuationRequest( _attenuation ), 500 );
        }

        protected override bool ProbeAntennaConnectionStatusImpl( int internalId )
        {
            return true;
        }


        protected override void StoreImpl( ITag tag )
        {
            throw new NotImplementedException();
        }

        protected override void LockImpl( ITag tag, EpcLockSpec lockSpec )
        {
            throw new NotImplementedException();
        }

        protected override void KillImpl( ITag tag, byte[] killPassword )
        {
            throw new NotImplementedException();
        }

        protected override void StoreAccessPasswordImpl( ITag tag, byte[] accessPassword )
        {
            throw new NotImplementedException();
        }

        protected override void StoreKillPasswordImpl( ITag tag, byte[] killPassword )
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Uses one of two checks. With heartbeats on, it only compares the time since the last
        /// heartbeat with ConnectionStatusPollInterval and sends nothing. With heartbeats off, a
        /// software revision request serves as the ping.
        /// </summary>
        protected override bool ProbeConnectionStatus()
        {
            if( this.HeartBeatType != EHeartBeatType.HEARBEAT_OFF )
            {
                //Lets see if we get a heart beat
                int currentTime = Environment.TickCount;
                // For example, with a 2000 ms poll interval and the last heartbeat 2500 ms ago,
                // the probe logs a warning and reports the connection as lost.
                if( currentTime - _lastHeartBeat > (int) this.ConnectionStatusPollInterval.Value.TotalMilliseconds )
                {
                    _logger.Warn( "Missing heartbeat for " + ( Environment.TickCount - _lastHeartBeat ) + " milliseconds." );

                    return false;
                }

                //Heartbeat received
                return true;
            }
            else
            {
                try
                {
                    // Any exception, including a timeout after 500 ms, counts as a lost
                    // connection; the response content is not inspected.
                    GetSoftwareRevisionResponse response = ( GetSoftwareRevisionResponse )this.SendDeviceRequest( new GetSoftwareRevisionRequest(), 500 );
                }
                catch( Exception ex )
                {
                    _logger.Debug( "Error probing connection status", ex );
                    return false;
                }

                return true;
            }
        }

        public override string SerialNumber
        {
            get { return _serialNumber; }
        }

        protected override string PowerUnit
        {
            get { return "dBm"; }
        }


        public override ETransponderType[] SupportedTransponderTypes
        {
            // A new array is built on each read, and it lists only Gen2.
            get { return new ETransponderType[] { ETransponderType.Gen2 }; }
        }

        protected override Type[] SupportedTagInterfaces
        {
            get { throw new NotImplementedException(); }
        }
        
        public override bool AntennaIsHotPluggable
        {
            get { return false; }
        }

        public override ERFPowerAdjustMode RFPowerAdjustMode
        {
            get { return ERFPowerAdjustMode.PowerLevel; }
        }

        public override bool CanProbeAntennaConnectionStatus
        {
            get { return false; }
        }

        public override bool Requires32Bit
        {
            get { return false; }
        }

        public override bool IsResettable
        {
            get { return true; }
        }

        public override bool CanLock
        {
            get { return true; }
        }

        public override bool CanKill
        {
            get { return true; }
        }





        private void RestoreFactorySettings()
        {
            RestoreFactorySettingsResponse response = (RestoreFactorySettingsResponse) this.SendDeviceRequest( new RestoreFactorySettingsRequest(), 500 );
        }

        /// <summary>
        /// Errors are swallowed so that both ConnectImpl and DeactivateImpl continue after a failed
        /// stop.
        /// </summary>
        private void StopInventory()
        {
            try
            {
                InventoryCyclicResponse response = (InventoryCyclicResponse) this.SendDeviceRequest( new InventoryCyclicRequest( EInventory.Off ), 500, 5 );
            }
            catch( Exception ex )
            {
                _logger.Warn( "Error inventory cyclic response", ex );
            }
        }

        /// <summary>
        /// Sends the off type together with the configured interval, so HeartBeatInterval must hold
        /// a value even when heartbeats are disabled.
        /// </summary>
        private void StopHeartBeats()
        {
            SetHeartBeatResponse response = (SetHeartBeatResponse) this.SendDeviceRequest( new SetHeartBeatRequest( EHeartBeatType.HEARBEAT_OFF, this.HeartBeatInterval.Value ), 500 );
        }

        private void SetHeartBeat()
        {
            SetHeartBeatResponse response = (SetHeartBeatResponse) this.SendDeviceRequest( new SetHeartBeatRequest( this.HeartBeatType, this.HeartBeatInterval.Value ), 500 );
        }

        /// <summary>
        /// Sends two separate one-byte parameter writes, RSSI reporting and then frequency
        /// reporting, each as 1 or 0. The inner blocks let both use the same local names.
        /// </summary>
        private void SetReportingParameters()
        {
            {
                EPUR_ADDR address = EPUR_ADDR.RSSI;

                byte[] payload = new byte[1];
                payload[ 0 ] = (byte)( ( this.EnableRSSIReporting ) ? 1 : 0 );

                SetParamResponse response = (SetParamResponse) this.SendDeviceRequest( new SetParamRequest( address, payload ), 500 );
            }
            {
                EPUR_ADDR address = EPUR_ADDR.Send_Frequency;

                byte[] payload = new byte[1];
                payload[ 0 ] = (byte)( ( this.EnableFrequencyReporting ) ? 1 : 0 );

                SetParamResponse response = (SetParamResponse) this.SendDeviceRequest( new SetParamRequest( address, payload ), 500 );
            }
        }

        /// <summary>
        /// Reads the device limits and sends ReaderSensitivity only if it lies inside them;
        /// otherwise it logs a warning, and the connect continues with the device's current
        /// sensitivity.
        /// </summary>
        private void SetSensitivity()
        {
            {
                GetSensitivityResponse response = (GetSensitivityResponse) this.SendDeviceRequest( new GetSensitivityRequest(), 500 );

                // Accepts only values with MaxSensitivity <= value <= MinSensitivity. For example,
                // with Max -90 and Min -40, -60 is sent while -95 or -30 only logs.
                if( this.ReaderSensitivity < response.MaxSensitivity || this.ReaderSensitivity > response.MinSensitivity )
                {
                    _logger.Warn( "Error setting sensitivity: this value must not be smaller than " + response.MinSensitivity + " and not exceed " + response.MaxSensitivity + "." );
                }
                else
                {
                    SetSensitivityResponse setResponse = (SetSensitivityResponse) this.SendDeviceRequest( new SetSensitivityRequest( (sbyte) this.ReaderSensitivity ), 500 );
                }
            }
        }


        /// <summary>
        /// Sends the hopping mode and the four ETSI channel flags in one request.
        /// </summary>
        private void SetHoppingMode()
        {
            SetFrequencyResponse response = (SetFrequencyResponse) this.SendDeviceRequest( new SetFrequencyRequest( this.HoppingMode, this.EnableETSIChannel04, this.EnableETSIChannel07, this.EnableETSIChannel10, this.EnableETSIChannel13 ), 500 );
        }

        /// <summary>
        /// Queries four revision values, but only the software response's KernelRevision is passed
        /// on. It is formatted with the invariant culture, so the version string does not depend on
        /// the host locale.
        /// </summary>
        private void SetDeviceVersion()
        {
            GetReaderTypeResponse readerType = (GetReaderTypeResponse) this.SendDeviceRequest( new GetReaderTypeRequest(), 500 );

            GetHardwareRevisionResponse hardwareRevision = (GetHardwareRevisionResponse) this.SendDeviceRequest( new GetHardwareRevisionRequest(), 500 );

            GetBootloaderRevisionResponse bootloaderRevision = (GetBootloaderRevisionResponse) this.SendDeviceRequest( new GetBootloaderRevisionRequest(), 500 );

            GetSoftwareRevisionResponse softwareRevision = (GetSoftwareRevisionResponse) this.SendDeviceRequest( new GetSoftwareRevisionRequest(), 500 );

            SetDeviceVersion( softwareRevision.KernelRevision.ToString( CultureInfo.InvariantCulture ) );
        }

        private void GetSerialNumber()
        {
            GetSerialNumberResponse response = (GetSerialNumberResponse) this.SendDeviceRequest( new GetSerialNumberRequest(), 500 );

            _serialNumber = response.SerialNumber;
        }

        /// <summary>
        /// Each activation builds a new poller that calls TagPollWorker at PollInterval.
        /// </summary>
        private void StartTagPoller()
        {
            _tagPoller = new DevicePoller( TagPollWorker, this.PollInterval );
            _tagPoller.Start();
        }

        /// <summary>
        /// Stop and Dispose are guarded separately, so a failure in one still lets the other run.
        /// The field is always cleared, which lets the next activation create a fresh poller.
        /// </summary>
        private void StopTagPoller()
        {
            try
            {
                _tagPoller.Stop();
            }
            catch( Exception ex )
            {
                _logger.Debug( "Error stopping tag poller", ex );
            }

            try
            {
                _tagPoller.Dispose();
            }
            catch( Exception ex )
            {
                _logger.Debug( "Error disposing tag poller", ex );
            }

            _tagPoller = null;
        }

        /// <summary>
        /// Runs on the poller's schedule. Each call requests one inventory round with a 500 ms
        /// timeout and reports its identifiers; an exception from the request is not caught here.
        /// </summary>
        private void TagPollWorker()
        {
            InventorySingleResponse response = (InventorySingleResponse) this.SendDeviceRequest( new InventorySingleRequest(), 500 );

            this.HandleTagInfos( response.Identifiers );
        }

        /// <summary>
        /// Ignores customData and passes the reader's DataModel instead. On failure it logs the
        /// error and returns null.
        /// </summary>
        private ITag CreateTagHandler( Type tagType, ETransponderType transponderType, IIdentifier identifier, object customData )
        {
            try
            {
                return CreateTagImpl( tagType, transponderType, identifier, DataModel );
            }
            catch( Exception ex )
            {
                _logger.Warn( "Error creating tag: ", ex );
            }

            return null;
        }

        /// <summary>
        /// Clearing the exit flag and resetting the event before the thread starts keeps a signal
        /// left from an earlier run from ending the next stop's wait early.
        /// </summary>
        private void StartNotificationHandler()
        {
            if( _notificationHandler != null )
            {
                //Handler is already running
                return;
            }

            _exitNotificationHandler = false;
            _notificationHandlerFinished.Reset();

            _notificationHandler = new Thread( NotificationHandler );
            _notificationHandler.Start();
        }

        /// <summary>
        /// Sets the exit flag, then waits up to _notificationHandlerFinishedTimeout ms for the loop
        /// to signal. If no signal arrives, it aborts and joins the thread; either way the thread
        /// field is cleared afterwards.
        /// </summary>
        private void StopNotificationHandler()
        {
            _exitNotificationHandler = true;

            if( _notificationHandlerFinished.WaitOne( _notificationHandlerFinishedTimeout ) == false )
            {
                _logger.Debug( "Error waiting for termination of notification handler" );

                _notificationHandler.Abort();
                _notificationHandler.Join();
            }

            _notificationHandler = null;
        }

        /// <summary>
        /// Runs until the exit flag is set. It dispatches heartbeat, state-change and
        /// cyclic-inventory notifications and ignores any other kind.
        /// </summary>
        private void NotificationHandler()
        {
            while( _exitNotificationHandler == false )
            {
                // A null result means nothing arrived within 50 ms, and the loop simply checks the
                // exit flag again.
                RFEmbeddedNotification notification = (RFEmbeddedNotification) CommandDispatcher.ReceiveNotification( 50 );

                if( notification == null )
                {
                    continue;
                }

                if( notification is HearBeatInterruptNotification )
                {
                    _logger.Debug( "Heartbeat received" );
                    // The timestamp is recorded before replying, so a failed reply does not make
                    // the connection look stale.
                    _lastHeartBeat = Environment.TickCount;

                    SendHeartBeat();
                }
                else if( notification is StateChangedInterruptNotification )
                {
                    // Subscribers run on this thread, and their exceptions are logged so the loop
                    // keeps running. A slow subscriber delays heartbeat and tag handling.
                    if( this.ReaderStateChanged != null )
                    {
                        try
                        {
                            this.ReaderStateChanged( this, new ReaderStateChangedEventArgs( ( (StateChangedInterruptNotification) notification ).Status ) );
                        }
                        catch( Exception ex )
                        {
                            _logger.Debug( "Error calling ReaderStateChanged event", ex );
                        }
                    }
                }
                else if( notification is InventoryCyclicInterruptNotification )
                {
                    ArrayList identifiers = ( (InventoryCyclicInterruptNotification) notification ).Identifiers;
                    HandleTagInfos( identifiers );
                }
            }

            _notificationHandlerFinished.Set();
        }


        /// <summary>
        /// Called from both the notification thread and the poller thread. A failing TagSeen for
        /// one tag is logged, and the remaining tags are still reported.
        /// </summary>
        private void HandleTagInfos( ArrayList infos )
        {
            foreach( TagInfo tag in infos )
            {
                try
                {
                    // Each tag is reported as a DataModelTag on antenna 0, with a Quality built
                    // from 1, the tag's RSSI_Q and the current local time.
                    TagSeen( typeof( DataModelTag ), ETransponderType.Gen2, tag.Identifier, 0, new Quality( 1, tag.RSSI_Q, DateTime.Now ), null );
                }
                catch( Exception ex )
                {
                    _logger.Warn( "Error calling TagSeen", ex );
                }
            }
        }

        /// <summary>
        /// Only the two duplex heartbeat types expect a reply; every other type returns without
        /// sending anything.
        /// </summary>
        private void SendHeartBeat()
        {
            if( this.HeartBeatType != EHeartBeatType.HEARBEAT_DUPLEX_ON && this.HeartBeatType != EHeartBeatType.HEARBEAT_DUPLEX_STATE_ON )
            {
                return;
            }

            SendDeviceMessage( new HeartBeatMessage() );
        }
    }
}
