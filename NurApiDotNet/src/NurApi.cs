/*
 * Wraps a native reader library for a .NET caller: almost every method checks that the native
 * handle hApi exists, forwards to a NurApiDll function and turns a nonzero status into a
 * NurApiException. Accessory notifications arrive as byte payloads, which HandleAccessoryEvent
 * decodes into one of three events. Firmware programming runs on a separate thread that reads the
 * type letter and file name left in shared fields by the Start methods. Most setup properties read
 * or write one field of ModuleSetup through GetModuleSetup and SetModuleSetup with one selection
 * flag. Setter calls borrow ModuleSetup instances from a small pool and return them afterwards.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Security.Cryptography;

namespace NurApiDotNet
{
	public partial class NurApi
	{
		#region NuralynxAcc


		/// <summary>
		/// Switches the imager aiming on or off. Like most methods here, it fails at once when no
		/// native handle exists and turns any nonzero native status into a NurApiException carrying
		/// that code.
		/// </summary>
		public void AccImagerAim(bool aim)
		{
			if (hApi == INVALID_HANDLE_VALUE)
				throw new NurApiException("API not created");

			// The native status code is 0 on success. Any other value is passed into the exception
			// unchanged.
			Int32 ret = NurApiDll.NurAccImagerAIM(hApi, aim); 

			if (ret != 0)
				throw new NurApiException("AccSetImagerAim", ret);
		}

		/// <summary>
		/// Sends an ASCII command string to the selected imager and returns a copy of its reply,
		/// trimmed to the length the native call reports.
		/// </summary>
		public byte[] AccImagerCmd(ImagerType imager, string cmd)
		{
			byte[] retbuf = new byte[1024];
			// cnt goes in as the capacity of retbuf and comes back as the number of reply bytes
			// written into it.
			Int32 cnt = 1024;

			// ASCII encoding gives one byte per character for plain ASCII text, so for such
			// commands cmd.Length matches the length of the byte array passed.
			Int32 ret = NurApiDll.NurAccImagerCmd(hApi, Encoding.ASCII.GetBytes(cmd), cmd.Length, (Int32)imager, retbuf, ref cnt); 

			if (ret != 0)
				throw new NurApiException("AccImagerCmd", ret);

			// A reply with no bytes yields null rather than an empty array, so callers must check
			// for null.
			if (cnt > 0)
			{
				byte[] response = new byte[cnt];
				Array.Copy(retbuf, response, cnt);
				return response;
			}

			return null;
		}

		/// <summary>
		/// Asks the accessory to store the current configuration of the given imager.
		/// </summary>
		public void AccImagerSaveConfig(ImagerType imager)
		{
			if (hApi == INVALID_HANDLE_VALUE)
				throw new NurApiException("API not created");

			Int32 ret = NurApiDll.NurAccImagerSaveConfig(hApi, (Int32)imager); 

			if (ret != 0)
				throw new NurApiException("AccImagerSaveConfig", ret);
		}

		/// <summary>
		/// Native enumeration callback. It appends each config it is handed to the sensors field,
		/// which AccSensorEnumerate resets before starting an enumeration.
		/// </summary>
		private void SensorEnumerateCallback(IntPtr hApi,
										ref AccessorySensorConfig cfg,
										Int32 cfgSize)
		{
			sensors.Add(cfg);
		}

		public List<AccessorySensorConfig> AccSensorEnumerate()
		{
			if (hApi == INVALID_HANDLE_VALUE)
				throw new NurApiException("API not created");

			// A new list for each call keeps results of earlier enumerations out of this one. The
			// list returned is the same object the callback fills.
			sensors = new List<AccessorySensorConfig>();

			NurApiDll.NurAccSensorEnumerateCallback cb = new NurApiDll.NurAccSensorEnumerateCallback(SensorEnumerateCallback);

			// The callback is handed configs while this call runs, so once it returns the list
			// holds the configs reported.
			Int32 res = NurApiDll.NurAccSensorEnumerate(hApi, cb);

			if (res != 0)
				throw new NurApiException("AccSensorEnumerate", res);

			return sensors;
		}

		/// <summary>
		/// cfg is passed by reference, so any values the native side writes back into it are what
		/// this method returns.
		/// </summary>
		public AccessorySensorConfig AccSensorSetConfig(AccessorySensorConfig cfg)
		{
			if (hApi == INVALID_HANDLE_VALUE)
				throw new NurApiException("API not created");

			Int32 res = NurApiDll.NurAccSensorSetConfig(hApi, ref cfg, Marshal.SizeOf(typeof(AccessorySensorConfig)));

			if (res != 0)
				throw new NurApiException("AccSensorSetConfig", res);

			return cfg;
		}

		public AccessorySensorConfig AccSensorGetConfig(byte source)
		{
			if (hApi == INVALID_HANDLE_VALUE)
				throw new NurApiException("API not created");

			AccessorySensorConfig cfg = default(AccessorySensorConfig);

			// Only source is set on the otherwise zeroed struct. It selects which sensor's
			// configuration the native call fills in.
			cfg.source = source;

			Int32 res = NurApiDll.NurAccSensorGetConfig(hApi, ref cfg, Marshal.SizeOf(typeof(AccessorySensorConfig)));

			if (res != 0)
				throw new NurApiException("AccSensorGetConfig", res);

			return cfg;
		}

		/// <summary>
		/// Returns the filter as it stands after the native call, which receives it by reference.
		/// </summary>
		public AccessorySensorFilter AccSensorSetFilter(byte source, AccessorySensorFilter filter)
		{
			if (hApi == INVALID_HANDLE_VALUE)
				throw new NurApiException("API not created");

			Int32 res = NurApiDll.NurAccSensorSetFilter(hApi, source, ref filter, Marshal.SizeOf(typeof(AccessorySensorFilter)));

			if (res != 0)
				throw new NurApiException("AccSensorSetFilter", res);

			return filter;

		}

		public AccessorySensorFilter AccSensorGetFilter(byte source)
		{
			if (hApi == INVALID_HANDLE_VALUE)
				throw new NurApiException("API not created");

			// Starts zeroed and is filled by the native call for the sensor named by source.
			AccessorySensorFilter filter = default(AccessorySensorFilter);

			Int32 res = NurApiDll.NurAccSensorGetFilter(hApi, source, ref filter, Marshal.SizeOf(typeof(AccessorySensorFilter)));

			if (res != 0)
				throw new NurApiException("AccSensorGetFilter", res);

			return filter;
		}

		/// <summary>
		/// Reads a sensor's current value. Only value type 3 is decoded, as range data; any other
		/// type raises INVALID_PARAMETER after a successful native read.
		/// </summary>
		public AccSensorData AccSensorGetValue(byte source)
		{
			if (hApi == INVALID_HANDLE_VALUE)
				throw new NurApiException("API not created");

			byte type = 0;
			// Five bytes hold the value. For range data, the 32-bit number starts at offset 1.
			byte[] buf = new byte[5];

			Int32 res = NurApiDll.NurAccSensorGetValue(hApi, source, ref type, buf, buf.Length);

			if (res != 0)
				throw new NurApiException("AccSensorGetValue", res);

			if (type == 3)
			{
				AccSensorRangeData rd = new AccSensorRangeData();

				rd.source = source;
				// This is a little-endian read of bytes 1 to 4. For example, buf = {t, 0x10, 0x27,
				// 0x00, 0x00} gives a range of 0x2710 = 10000.
				rd.range = BytesToDWord(buf, 1);

				return rd;
			}
			else
			{
				// The native call succeeded, but the type it reported has no decoding here, so the
				// caller gets an invalid-parameter error instead of raw bytes.
				throw new NurApiException("AccSensorGetValue", (Int32)ErrorCodes.INVALID_PARAMETER);
			}
		}

		/// <summary>
		/// The accessors are synchronized and lock on this instance, so subscription changes made
		/// from different threads do not lose handlers.
		/// </summary>
		public event EventHandler<AccessoryEventArgs> AccessoryEvent
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { accessoryEvent += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { accessoryEvent -= value; }
		}

		public event EventHandler<AccessorySensorChangedEventArgs> AccessorySensorChangedEvent
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { accessorySensorChangedEvent += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { accessorySensorChangedEvent -= value; }
		}

		public event EventHandler<AccessoryRangeDataEventArgs> AccessoryRangeDataEvent
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { accessoryRangeDataEvent += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { accessoryRangeDataEvent -= value; }
		}

		/// <summary>
		/// Decodes an accessory notification payload whose first byte is the event type and routes
		/// it to one of the three events. An empty payload raises nothing.
		/// </summary>
		private void HandleAccessoryEvent(UInt32 timestamp, Int32 status, byte[] data)
		{
			if (data.Length >= 1)
			{
				AccessoryEventType et = (AccessoryEventType)data[0];

				switch (et)
				{
					case AccessoryEventType.SensorChanged:
						{
							// The delegate is copied to a local before the null check. A handler
							// removed on another thread between the check and the call therefore
							// cannot cause a null invocation.
							EventHandler<AccessorySensorChangedEventArgs> eh = accessorySensorChangedEvent;

							if (eh != null)
							{
								// The struct is marshalled from the bytes after the type byte.
								AccessorySensorChangedEventArgs args =
									new AccessorySensorChangedEventArgs(timestamp,
										ArrayToStruct<AccessorySensorChanged>(data, 1));

								eh(this, args);
							}
						}
						break;

					case AccessoryEventType.SensorRangeData:
						{
							EventHandler<AccessoryRangeDataEventArgs> eh = accessoryRangeDataEvent;

							// Six bytes are needed: type, source, then a 4-byte little-endian
							// range starting at offset 2. Shorter payloads are dropped silently.
							if (eh != null && data.Length >= 6)
							{
								AccSensorRangeData rd = new AccSensorRangeData();

								// data[1] is the sensor source. For example, the payload {type, 2,
								// 0xE8, 0x03, 0, 0} gives source 2 and range 1000.
								rd.source = data[1];
								rd.range = BytesToDWord(data, 2);

								AccessoryRangeDataEventArgs args = new AccessoryRangeDataEventArgs(timestamp, rd);

								eh(this, args);
							}
						}
						break;

					// Any other type is passed on raw, with the status and the full payload
					// including its type byte.
					default:
						{
							EventHandler<AccessoryEventArgs> eh = accessoryEvent;

							if (eh != null)
							{
								AccessoryEventArgs args = new AccessoryEventArgs(timestamp, status, et, data);

								eh(this, args);
							}
						}
						break;
				}
			}
		}
		/// <summary>
		/// Reads a little-endian 16-bit value: {0x34, 0x12} gives 0x1234. A high byte of 0x80 or
		/// above gives a negative result.
		/// </summary>
		private static Int16 BytesToWord(byte[] buf, Int32 offset)
		{
			return (Int16)((buf[offset] & 0xFF) | ((buf[offset + 1] & 0xFF) << 8));
		}
		/// <summary>
		/// Reads a little-endian 32-bit value from the four bytes starting at offset. If buf[offset
		/// + 3] has its top bit set, the result is negative.
		/// </summary>
		private static Int32 BytesToDWord(byte[] buf, Int32 offset)
		{
			return buf[offset] |
			       buf[offset + 1] << 8 |
			       buf[offset + 2] << 16 |
			       buf[offset + 3] << 24;
		}


		/// <summary>
		/// Sends the parameters as a custom command with code 0x55 and returns the reply bytes from
		/// CustomCmd.
		/// </summary>
		byte[] DoCustomAccCommand(byte[] commandParameters)
		{
			return CustomCmd(0x55, commandParameters);
		}
		#endregion
		#region Programming


		/// <summary>
		/// Foreground thread for programming
		/// </summary>
		private void ProgrammingThread()
		{
			try
			{
				// ret stays 0 when mProgramType matches none of the four letters, so an unknown
				// type finishes without error.
				Int32 ret = 0;
				// Each letter selects one native programming routine: smart-device file,
				// application, bootloader or security chip. Every routine is given the same file
				// name field.
				if (mProgramType == 'S')
					ret = NurApiDll.NurApiProgramSmartFile(hApi, mProgramFname);
				else if (mProgramType == 'A')
					ret = NurApiDll.NurApiProgramAppFile(hApi, mProgramFname);
				else if (mProgramType == 'B')
					ret = NurApiDll.NurApiProgramBootloaderFile(hApi, mProgramFname);
				else if (mProgramType == 'I')
					ret = NurApiDll.NurApiProgramSecChipFile(hApi, mProgramFname);
				if (ret != 0)
					throw new NurApiException("Program " + mProgramType, ret);
			}
			catch (Exception e)
			{
				// Failures, including the exception thrown just above, are only logged. The thread
				// ends quietly and the caller of the Start method never receives an exception.
				ELog("Program failure: " + e.ToString());
			}
			// This field is cleared on every exit path. Clearing it is what lets the Start methods
			// accept a new programming request.
			mProgrammingThread = null;
		}

		/// <summary>
		/// Each Start method records a type letter and file name in shared fields, starts
		/// ProgrammingThread and returns at once. A request made while the field still holds a
		/// thread is refused.
		/// </summary>
		public void StartProgramSmartDeviceUpdate(String fname)
		{
			if (hApi == INVALID_HANDLE_VALUE)
				throw new NurApiException("API not created");

			// A non-null mProgrammingThread means a run has not yet finished. The programming
			// thread sets it back to null when it ends.
			if (mProgrammingThread != null)
				throw new NurApiException("Already programming");

			// The fields must be set before Start, because the new thread reads them as soon as it
			// runs.
			mProgramType = 'S';
			mProgramFname = fname;
			mProgrammingThread = new Thread(new ThreadStart(ProgrammingThread));
			mProgrammingThread.Start();
		}

		public void StartProgramApp(String fname)
		{
			if (hApi == INVALID_HANDLE_VALUE)
				throw new NurApiException("API not created");

			if (mProgrammingThread != null)
				throw new NurApiException("Already programming");

			mProgramType = 'A';
			mProgramFname = fname;
			mProgrammingThread = new Thread(new ThreadStart(ProgrammingThread));
			mProgrammingThread.Start();
		}

		public void StartProgramBootloader(String fname)
		{
			if (hApi == INVALID_HANDLE_VALUE)
				throw new NurApiException("API not created");

			if (mProgrammingThread != null)
				throw new NurApiException("Already programming");

			mProgramType = 'B';
			mProgramFname = fname;
			mProgrammingThread = new Thread(new ThreadStart(ProgrammingThread));
			mProgrammingThread.Start();
		}

		public void StartProgramSecChip(String fname)
		{
			if (hApi == INVALID_HANDLE_VALUE)
				throw new NurApiException("API not created");

			if (mProgrammingThread != null)
				throw new NurApiException("Already programming");

			mProgramType = 'I';
			mProgramFname = fname;
			mProgrammingThread = new Thread(new ThreadStart(ProgrammingThread));
			mProgrammingThread.Start();
		}

		#endregion

		#region Miscellaneous


		public char GetMode()
		{
			if (hApi == INVALID_HANDLE_VALUE)
				throw new NurApiException("API not created");

			// mode is passed by reference for the native call to fill in.
			char mode = 'X';

			Int32 ret = NurApiDll.NurApiGetMode(hApi, ref mode);

			if (ret != 0)
				throw new NurApiException("NurApiGetMode", ret);

			return mode;
		}

		public void EnterBoot()
		{
			if (hApi == INVALID_HANDLE_VALUE)
				throw new NurApiException("API not created");

			Int32 ret = NurApiDll.NurApiEnterBoot(hApi);

			if (ret != 0)
				throw new NurApiException("NurApiEnterBoot", ret);
		}

		public void ModuleRestart()
		{
			if (hApi == INVALID_HANDLE_VALUE)
				throw new NurApiException("API not created");

			Int32 ret = NurApiDll.NurApiModuleRestart(hApi);

			if (ret != 0)
				throw new NurApiException("NurApiModuleRestart", ret);

		}

		/// <summary>
		/// Passes the caller's byte array and the length they give straight to the native call.
		/// Neither value is checked here.
		/// </summary>
		public void ContCarrier(byte[] data, UInt32 dataLen)
		{
			if (hApi == INVALID_HANDLE_VALUE)
				throw new NurApiException("API not created");

			Int32 ret = NurApiDll.NurApiContCarrier(hApi, data, dataLen);

			if (ret != 0)
				throw new NurApiException("NurApiContCarrier", ret);
		}

		public void StopContCarrier()
		{
			if (hApi == INVALID_HANDLE_VALUE)
				throw new NurApiException("API not created");

			Int32 ret = NurApiDll.NurApiStopContCarrier(hApi);

			if (ret != 0)
				throw new NurApiException("NurApiStopContCarrier", ret);
		}

		/// <summary>
		/// Convenience overload with room for 64 channel entries.
		/// </summary>
		public ScanChannelInfo[] ScanChannels()
		{
			return ScanChannels(64);
		}

		public ScanChannelInfo[] ScanChannels(Int32 maxChannels)
		{
			if (hApi == INVALID_HANDLE_VALUE)
				throw new NurApiException("API not created");

			int infoSize = Marshal.SizeOf(typeof(ScanChannelInfo));

			// The unmanaged buffer is sized for maxChannels entries. count goes in as that
			// capacity and comes back as the number of entries filled.
			IntPtr buf = Marshal.AllocHGlobal(maxChannels * infoSize);

			UInt32 count = (UInt32)maxChannels;

			Int32 ret = NurApiDll.NurApiScanChannels(hApi, buf, ref count);

			if (ret != 0)
			{
				// The buffer is freed before throwing, so a failed scan does not leak it.
				Marshal.FreeHGlobal(buf);

				throw new NurApiException("NurApiScanChannels", ret);
			}


			ScanChannelInfo[] info = new ScanChannelInfo[count];

			for (int i = 0; i < info.Length; i++)
			{
				// Entry i starts i * infoSize bytes into the buffer. With a 12-byte entry, entry 3
				// would start at byte 36.
				IntPtr ptr = new IntPtr(buf.ToInt64() + (infoSize * i));
				info[i] = (ScanChannelInfo)Marshal.PtrToStructure(ptr, typeof(ScanChannelInfo));
			}

			// The buffer is freed only after every entry has been copied into managed structs.
			Marshal.FreeHGlobal(buf);

			return info;
		}

		public ReflectedPowerInfo GetReflectedPower()
		{
			if (hApi == INVALID_HANDLE_VALUE)
				throw new NurApiException("API not created");

			ReflectedPowerInfo info = default(ReflectedPowerInfo);

			Int32 ret = NurApiDll.NurApiGetReflectedPower(hApi, ref info);

			if (ret != 0)
				throw new NurApiException("NurApiGetReflectedPower", ret);

			return info;
		}

		/// <summary>
		/// Same as the parameterless overload, but the measurement is made at the given frequency.
		/// </summary>
		public ReflectedPowerInfo GetReflectedPower(UInt32 freq)
		{
			if (hApi == INVALID_HANDLE_VALUE)
				throw new NurApiException("API not created");

			ReflectedPowerInfo info = default(ReflectedPowerInfo);

			Int32 ret = NurApiDll.NurApiGetReflectedPowerFreq(hApi, freq, ref info);

			if (ret != 0)
				throw new NurApiException("NurApiGetReflectedPowerFreq", ret);

			return info;
		}

		public double GetReflectedPowerValue(UInt32 freq)
		{
			if (hApi == INVALID_HANDLE_VALUE)
				throw new NurApiException("API not created");

			double val;
			int ival = 0;

			// The native call reports an integer. Dividing by 1000 below turns it into a double,
			// so -12345 becomes -12.345.
			int ret = NurApiDll.NurApiGetReflectedPowerValue(hApi,freq,ref ival);

			if (ret != 0)
				throw new NurApiException("GetReflectedPowerValue", ret);

			val = ival;
			val /= 1000;

			return val;
		}

		/// <summary>
		/// Marshals a struct from the start of the array.
		/// </summary>
		public static T ArrayToStruct<T>(byte[] ptr)
		{
			return ArrayToStruct<T>(ptr, 0);
		}

		/// <summary>
		/// Copies all bytes from index to the end into unmanaged memory and marshals a T from that
		/// copy. A negative index, or one past the array length, throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public static T ArrayToStruct<T>(byte[] ptr, Int32 index)
		{
			if (index < 0 || ((ptr.Length - index) < 0))
				throw new ArgumentOutOfRangeException();

			IntPtr buf = Marshal.AllocHGlobal(ptr.Length - index);

			Marshal.Copy(ptr, index, buf, ptr.Length - index);

			T ret = (T)Marshal.PtrToStructure(buf, typeof(T));

			Marshal.FreeHGlobal(buf);

			return ret;
		}
		#endregion

		#region Properties To Setup

		/// <summary>
		/// Gets a ModuleSetup from the pool. A released instance is reused when one is queued;
		/// otherwise a new one is made with the four-element arrays that SetModuleSetup requires
		/// for the per-antenna flags.
		/// </summary>
		private ModuleSetup GetSetup()
		{
			if (availableSetups.Count > 0)
				return availableSetups.Dequeue();

			return new ModuleSetup { perAntPower = new int[4], perAntOffset = new int[4] };
		}

		/// <summary>
		/// Returns a setup to the pool. Values left in it carry over to the next caller of
		/// GetSetup, which sets only the field for its own flag.
		/// </summary>
		private void ReleaseSetup(ModuleSetup s)
		{
			availableSetups.Enqueue(s);
		}

		/// <summary>
		/// Set module setup and release it to the available pool.
		/// 
		/// This is a convenience method used by all setup properties
		/// below which do not need to preserve the individual setups.
		/// We can do this because those setup structs are never changed.
		/// </summary>
		/// <param name="setupFlags"></param>
		/// <param name="setup"></param>
		private void SetModuleSetupAndRelease(int setupFlags, ref ModuleSetup setup)
		{
			try
			{
				// The finally block returns the setup to the pool whether the set succeeds or
				// throws. The bare rethrow keeps the original exception and its stack.
				SetModuleSetup(setupFlags, ref setup);
			}
			catch
			{
				throw;
			}
			finally
			{
				ReleaseSetup(setup);
			}
		}

		/// <summary>
		/// Module link frequency
		/// </summary>
		public int LinkFrequency
		{
			// Each getter of this kind reads a fresh setup from the module for a single flag and
			// returns the matching field. Each setter takes a pooled setup, fills that one field
			// and sends it with the same flag.
			get
			{
				return GetModuleSetup((int)SetupSelect.LINK_FREQUENCY).linkFreq;
			}
			set
			{
				ModuleSetup setup = GetSetup();
				setup.linkFreq = value;
				SetModuleSetupAndRelease((int)SetupSelect.LINK_FREQUENCY, ref setup);
			}
		}

		/// <summary>
		/// Module RX decoding setting
		/// </summary>
		public int RxDecoding
		{
			get
			{
				return GetModuleSetup((int)SetupSelect.RX_DECODING).rxDecoding;
			}
			set
			{
				ModuleSetup setup = GetSetup();
				setup.rxDecoding = value;
				SetModuleSetupAndRelease((int)SetupSelect.RX_DECODING, ref setup);
			}
		}

		/// <summary>
		/// Module TX power setting
		/// </summary>
		public int TxLevel
		{
			get
			{
				return GetModuleSetup((int)SetupSelect.TX_POWER).txLevel;
			}
			set
			{
				ModuleSetup setup = GetSetup();
				setup.txLevel = value;
				SetModuleSetupAndRelease((int)SetupSelect.TX_POWER, ref setup);
			}
		}

		/// <summary>
		/// Module TX modulation setting
		/// </summary>
		public int TxModulation
		{
			get
			{
				return GetModuleSetup((int)SetupSelect.TX_MODULATION).txModulation;
			}
			set
			{
				ModuleSetup setup = GetSetup();
				setup.txModulation = value;
				SetModuleSetupAndRelease((int)SetupSelect.TX_MODULATION, ref setup);
			}
		}

		/// <summary>
		/// Module operating region
		/// </summary>
		public int Region
		{
			get
			{
				return GetModuleSetup((int)SetupSelect.REGION).regionId;
			}
			set
			{
				ModuleSetup setup = GetSetup();
				setup.regionId = value;
				SetModuleSetupAndRelease((int)SetupSelect.REGION, ref setup);
			}
		}

		/// <summary>
		/// Inventory Q value
		/// </summary>
		public int InventoryQ
		{
			get
			{
				return GetModuleSetup((int)SetupSelect.INV_Q).inventoryQ;
			}
			set
			{
				ModuleSetup setup = GetSetup();
				setup.inventoryQ = value;
				SetModuleSetupAndRelease((int)SetupSelect.INV_Q, ref setup);
			}
		}

		/// <summary>
		/// Inventory session ID
		/// </summary>
		public int InventorySession
		{
			get
			{
				return GetModuleSetup((int)SetupSelect.INV_SESSION).inventorySession;
			}
			set
			{
				ModuleSetup setup = GetSetup();
				setup.inventorySession = value;
				SetModuleSetupAndRelease((int)SetupSelect.INV_SESSION, ref setup);
			}
		}

		/// <summary>
		/// round count. (value: 0..255)
		/// </summary>
		public int InventoryRounds
		{
			get
			{
				return GetModuleSetup((int)SetupSelect.INV_ROUNDS).inventoryRounds;
			}
			set
			{
				ModuleSetup setup = GetSetup();
				setup.inventoryRounds = value;
				SetModuleSetupAndRelease((int)SetupSelect.INV_ROUNDS, ref setup);
			}
		}

		/// <summary>
		/// enabled antennas bitmask. (bits 0..3: antennas 0..3)
		/// </summary>
		public int AntennaMask
		{
			get
			{
				return GetModuleSetup((int)SetupSelect.INV_ANTENNA_SELECT).antennaMask;
			}
			set
			{
				ModuleSetup setup = GetSetup();
				setup.antennaMask = value;
				SetModuleSetupAndRelease((int)SetupSelect.INV_ANTENNA_SELECT, ref setup);
			}
		}

		/// <summary>
		/// Extended antenna mask
		/// </summary>
		public uint AntennaMaskEx
		{
			get
			{
				// Falls back to the four-bit AntennaMask when the module rejects the extended mask
				// with NOT_APPLICABLE_COMMAND. Other errors propagate.
				try
				{
					return GetModuleSetup((int)SetupSelect.ANTENNAMASKEX).antennaMaskEx;
				}
				catch (NurApiException E)
				{
					if (E.error == (int)ErrorCodes.NOT_APPLICABLE_COMMAND)
						return (uint)this.AntennaMask;

					throw;
				}
			}

			set
			{
				ModuleSetup setup = GetSetup();

				try
				{
					setup.antennaMaskEx = value;
					SetModuleSetupAndRelease((int)SetupSelect.ANTENNAMASKEX, ref setup);
				}
				catch (NurApiException E)
				{
					// By the time this catch runs, SetModuleSetupAndRelease has already returned
					// setup to the pool. The fallback writes the value through AntennaMask as an
					// int.
					if (E.error == (int)ErrorCodes.NOT_APPLICABLE_COMMAND)
					{
						this.AntennaMask = (int)value;
					}
					else
						throw;
				}
			}
		}




		/// <summary>
		/// Autotune setup
		/// </summary>
		public AutotuneSetup Autotune
		{
			get
			{
				return GetModuleSetup((int)SetupSelect.AUTOTUNE).autotune;
			}
			set
			{
				ModuleSetup setup = GetSetup();
				setup.autotune = value;
				SetModuleSetupAndRelease((int)SetupSelect.AUTOTUNE, ref setup);
			}
		}

		/// <summary>
		/// TX power for each antenna
		/// </summary>
		public int[] AntennaPowerEx
		{
			get
			{
				return GetModuleSetup((int)SetupSelect.PER_ANT_POWER_EX).antPowerEx;
			}
			set
			{
				ModuleSetup setup = GetSetup();
				setup.antPowerEx = value;
				SetModuleSetupAndRelease((int)SetupSelect.PER_ANT_POWER_EX, ref setup);
			}
		}

		/// <summary>
		/// RX sensitivity of module.  
		/// </summary>
		public int RxSensitivity
		{
			get
			{
				return GetModuleSetup((int)SetupSelect.RX_SENSITIVITY).rxSensitivity;
			}
			set
			{
				ModuleSetup setup = GetSetup();
				setup.rxSensitivity = value;
				SetModuleSetupAndRelease((int)SetupSelect.RX_SENSITIVITY, ref setup);
			}
		}

		/// <summary>
		/// Module RF profile
		/// </summary>
		public int RfProfile
		{
			get
			{
				return GetModuleSetup((int)SetupSelect.RF_PROFILE).rfProfile;
			}
			set
			{
				ModuleSetup setup = GetSetup();
				setup.rfProfile = value;
				SetModuleSetupAndRelease((int)SetupSelect.RF_PROFILE, ref setup);
			}
		}

		/// <summary>
		/// Expands AntennaMaskEx into antenna numbers by testing bits 0 to 31. A mask of 0x5 gives
		/// [0, 2].
		/// </summary>
		public List<int> EnabledAntennas
		{
			get
			{
				List<int> antennas = new List<int>();

				uint bit = 1;
				uint mask = this.AntennaMaskEx;
				for (int antenna = 0; antenna < 32; ++antenna)
				{
					if ((bit & mask) != 0)
					{
						antennas.Add(antenna);
					}
					bit <<= 1;
				}
				return antennas;
			}

			set
			{
				uint val = 0;
				// An empty list is rejected rather than clearing all antennas.
				if (value.Count < 1)
					throw new NurApiException("Invalid list parameter.");

				foreach (int ant in value)
				{
					if (ant > 31 || ant < 0)
						throw new NurApiException("Invalid antenna ID " + ant + " found.");

					// Each ID sets its own bit, so duplicates change nothing. For example, [1, 3]
					// gives 0xA.
					val |= ((uint)1) << ant;
				}
				this.AntennaMaskEx = val;
			}
		}

		/// <summary>
		/// Uses the same bit expansion as EnabledAntennas, but the mask comes from
		/// GetEnabledGridAntennas and is written back through SetEnabledGridAntennas.
		/// </summary>
		public List<int> EnabledGridAntennas
		{
			get
			{
				List<int> antennas = new List<int>();

				uint bit = 1;
				uint mask = this.GetEnabledGridAntennas();
				for (int antenna = 0; antenna < 32; ++antenna)
				{
					if ((bit & mask) != 0)
					{
						antennas.Add(antenna);
					}
					bit <<= 1;
				}
				return antennas;
			}

			set
			{
				uint val = 0;
				if (value.Count < 1)
					throw new NurApiException("Invalid list parameter.");

				foreach (int ant_tmp in value)
				{
					// Casting to uint turns a negative ID into a large number that fails the > 31
					// test. For example, -1 is rejected and reported as 4294967295.
					uint ant = (uint)ant_tmp;
					if (ant > 31 || ant < 0 )
						throw new NurApiException("Invalid grid antenna ID " + ant + " found.");

					val |= ((uint)1) << (int)ant;
				}

				this.SetEnabledGridAntennas(val);
			}
		}


		/// <summary>
		/// Timeout value if only certain amount of trigger detected.
		/// </summary>
		public int ScanSingleTriggerTimeout
		{
			get
			{
				return GetModuleSetup((int)SetupSelect.SCAN_SINGLE_TRIGGER_TIMEOUT).scanSingleTriggerTimeout;
			}
			set
			{
				ModuleSetup setup = GetSetup();
				setup.scanSingleTriggerTimeout = value;
				SetModuleSetupAndRelease((int)SetupSelect.SCAN_SINGLE_TRIGGER_TIMEOUT, ref setup);
			}
		}

		/// <summary>
		/// Timeout value if only certain amount of trigger detected.
		/// </summary>
		public int InventoryTriggerTimeout
		{
			get
			{
				return GetModuleSetup((int)SetupSelect.INV_TRIGGER_TIMEOUT).inventoryTriggerTimeout;
			}
			set
			{
				ModuleSetup setup = GetSetup();
				setup.inventoryTriggerTimeout = value;
				SetModuleSetupAndRelease((int)SetupSelect.INV_TRIGGER_TIMEOUT, ref setup);
			}
		}

		/// <summary>
		/// antenna ID of selected antenna for next command.
		/// </summary>
		public int SelectedAntenna
		{
			get
			{
				return GetModuleSetup((int)SetupSelect.SELECTED_ANTENNA).selectedAntenna;
			}
			set
			{
				ModuleSetup setup = GetSetup();
				setup.selectedAntenna = value;
				SetModuleSetupAndRelease((int)SetupSelect.SELECTED_ANTENNA, ref setup);
			}
		}

		/// <summary>
		/// per command optional configuration flags
		/// </summary>
		public int OpFlags
		{
			get
			{
				// opFlags is held as a UInt32 in the setup. It is cast to int here and back to
				// UInt32 in the setter.
				return (int)GetModuleSetup((int)SetupSelect.OPFLAGS).opFlags;
			}
			set
			{
				ModuleSetup setup = GetSetup();
				setup.opFlags = (UInt32)value;
				SetModuleSetupAndRelease((int)SetupSelect.OPFLAGS, ref setup);
			}
		}

		/// <summary>
		/// Specify if NUR_NOTIFICATION_HOPEVENT should be sent or not.
		/// </summary>
		public bool EnableHopEvents
		{
			get
			{
				// Each flag property below does a read-modify-write through OpFlags, costing one
				// module read and one module write. For example, with OpFlags at 0x0003, disabling
				// hop events writes 0x0002.
				return (OpFlags & 0x0001) != 0;
			}
			set
			{
				if (value == true)
					OpFlags |= 0x0001;
				else
					OpFlags &= ~0x0001;
			}
		}
		/// <summary>
		/// Specify if inventory stream contains in-between EPC.Zeros entries (for RSSI graphs etc).
		/// These entries are tagless inventory round entries which are marked with .Zero-flag in 
		/// EpcEnum events and inventory stream.
		/// </summary>
		public bool EnableInvStreamZeros
		{
			get
			{
				return (OpFlags & 0x0002) != 0;
			}
			set
			{
				if (value == true)
					OpFlags |= 0x0002;
				else
					OpFlags &= ~0x0002;
			}
		}
		/// <summary>
		/// Specify if module should generate NUR_NOTIFICATION_TUNEEVENT notification when
		/// module changes frequency due to tunings or hops.  
		/// These events can be very often when module is operating in search mode.
		/// </summary>
		public bool EnableTuneEvents
		{
			get
			{
				return (OpFlags & 0x1000) != 0;
			}
			set
			{
				if (value == true)
					OpFlags |= 0x1000;
				else
					OpFlags &= ~0x1000;
			}
		}
		/// <summary>
		/// Specify if NurApi tag storage should contain RF phase information.
		/// This setting must be set BEFORE inventory operation.
		/// </summary>
		public bool EnableTagPhaseInfo
		{
			get
			{
				return (OpFlags & 0x4000) != 0;
			}
			set
			{
				if (value == true)
					OpFlags |= 0x4000;
				else
					OpFlags &= ~0x4000;
			}
		}

		/// <summary>
		/// Get module baud rate setup.  This method can be used when connected to module via any transport.
		/// </summary>
		public Int32 BaudRate
		{
			get
			{
				// BaudRate and RealBaudRate only forward to their get and set methods.
				return GetBaudrate();
			}
			set
			{
				SetBaudrate(value);
			}
		}

		/// <summary>
		/// Get actual serial port baud rate in use when connected via serial port..
		/// </summary>
		public Int32 RealBaudRate
		{
			get
			{
				return GetRealBaudrate();
			}
			set
			{
				SetRealBaudrate(value);
			}
		}

		/// <summary>
		/// A or B.  target specifies what session A/B to wait for during normal Inventory operations
		/// </summary>
		public Int32 InventoryTarget
		{
			get
			{
				return GetModuleSetup((int)SetupSelect.INV_TARGET).inventoryTarget;
			}
			set
			{
				ModuleSetup setup = GetSetup();
				setup.inventoryTarget = value;
				SetModuleSetupAndRelease((int)SetupSelect.INV_TARGET, ref setup);
			}
		}

		/// <summary>
		/// Default EPC word length just for NurApi internal state management 
		/// </summary>
		public Int32 InventoryEpcLength
		{
			get
			{
				return GetModuleSetup((int)SetupSelect.INV_EPCLEN).inventoryEpcLength;
			}
			set
			{
				ModuleSetup setup = GetSetup();
				setup.inventoryEpcLength = value;
				SetModuleSetupAndRelease((int)SetupSelect.INV_EPCLEN, ref setup);
			}
		}

		/// <summary>
		/// Selecting transponder RSSI-filtering method to be used for all
		///	subsequent read-transponder commands
		/// </summary>
		public RssiFilter ReadRssiFilter
		{
			get
			{
				return GetModuleSetup((int)SetupSelect.RSSI_FILTER_RD).readRssiFilter;
			}
			set
			{
				ModuleSetup setup = GetSetup();
				setup.readRssiFilter = value;
				SetModuleSetupAndRelease((int)SetupSelect.RSSI_FILTER_RD, ref setup);
			}
		}

		/// <summary>
		/// Selecting transponder RSSI-filtering method to be used for all
		///	subsequent program-transponder commands
		/// </summary>
		public RssiFilter WriteRssiFilter
		{
			get
			{
				return GetModuleSetup((int)SetupSelect.RSSI_FILTER_WR).writeRssiFilter;
			}
			set
			{
				ModuleSetup setup = GetSetup();
				setup.writeRssiFilter = value;
				SetModuleSetupAndRelease((int)SetupSelect.RSSI_FILTER_WR, ref setup);
			}
		}

		/// <summary>
		/// Selecting transponder RSSI-filtering method to be used for all
		///	subsequent inventory commands
		/// </summary>
		public RssiFilter InventoryRssiFilter
		{
			get
			{
				return GetModuleSetup((int)SetupSelect.RSSI_FILTER_INV).inventoryRssiFilter;
			}
			set
			{
				ModuleSetup setup = GetSetup();
				setup.inventoryRssiFilter = value;
				SetModuleSetupAndRelease((int)SetupSelect.RSSI_FILTER_INV, ref setup);
			}
		}

		/// <summary>
		/// timeout in milliseconds when reading from transponder
		/// </summary>
		public Int32 ReadTimeout
		{
			get
			{
				return GetModuleSetup((int)SetupSelect.TIMEOUT_RD).readTO;
			}
			set
			{
				ModuleSetup setup = GetSetup();
				setup.readTO = value;
				SetModuleSetupAndRelease((int)SetupSelect.TIMEOUT_RD, ref setup);
			}
		}

		/// <summary>
		/// timeout in milliseconds when writing to transponder
		/// </summary>
		public Int32 WriteTimeout
		{
			get
			{
				return GetModuleSetup((int)SetupSelect.TIMEOUT_WR).writeTO;
			}
			set
			{
				ModuleSetup setup = GetSetup();
				setup.writeTO = value;
				SetModuleSetupAndRelease((int)SetupSelect.TIMEOUT_WR, ref setup);
			}
		}

		/// <summary>
		/// timeout in milliseconds when locking the transponder
		/// </summary>
		public Int32 LockTimeout
		{
			get
			{
				return GetModuleSetup((int)SetupSelect.TIMEOUT_LOCK).lockTO;
			}
			set
			{
				ModuleSetup setup = GetSetup();
				setup.lockTO = value;
				SetModuleSetupAndRelease((int)SetupSelect.TIMEOUT_LOCK, ref setup);
			}
		}

		/// <summary>
		/// timeout in milliseconds when "killing" the transponder
		/// </summary>
		public Int32 KillTimeout
		{
			get
			{
				return GetModuleSetup((int)SetupSelect.TIMEOUT_KILL).killTO;
			}
			set
			{
				ModuleSetup setup = GetSetup();
				setup.killTO = value;
				SetModuleSetupAndRelease((int)SetupSelect.TIMEOUT_KILL, ref setup);
			}
		}

		/// <summary>
		/// Period setup Register value. Value must be 1 - 1000
		/// </summary>
		public Int32 PeriodSetup
		{
			get
			{
				// PeriodSetup and PeriodSetupSave read the same value. Only their setters differ,
				// passing false or true as the save argument.
				Int32 value = 0;
				this.GetInventoryPeriod(ref value);
				return value;
			}
			set
			{
				this.SetInventoryPeriod(value, false);
			}
		}

		/// <summary>
		/// Period setup Register value which is written to flash also. (Value must be 1 - 1000)
		/// </summary>
		public Int32 PeriodSetupSave
		{
			get
			{
				Int32 value = 0;
				this.GetInventoryPeriod(ref value);
				return value;
			}
			set
			{
				this.SetInventoryPeriod(value, true);
			}
		}

		/// <summary>
		/// TX power for each antenna
		/// </summary>
		public int[] AntennaPower
		{
			get
			{
				// Reads the whole setup through the overload without flags, unlike the other
				// getters.
				return GetModuleSetup().perAntPower;
			}
			set
			{
				// Exactly four values are required, matching the pooled perAntPower array they are
				// copied into.
				if (value.Length != 4)
					throw new NurApiException("Invalid number antennas.");

				ModuleSetup setup = GetSetup();
				Array.Copy(value, setup.perAntPower, value.Length);

				SetModuleSetupAndRelease((int)SetupSelect.PER_ANT_POWER, ref setup);
			}
		}

		public int PowerOffset
		{
			get
			{
				// Only the first offset entry is read. The setter writes the value there and
				// zeroes the other three.
				return GetModuleSetup((int)SetupSelect.PER_ANT_OFFSET).perAntOffset[0];
			}
			set
			{
				ModuleSetup setup = GetSetup();
				int[] vals = new int[] {
					value, 0, 0, 0
				};

				Array.Copy(vals, setup.perAntOffset, vals.Length);

				SetModuleSetupAndRelease((int)SetupSelect.PER_ANT_OFFSET, ref setup);
			}
		}

		public bool AutotuneEnable
		{
			get
			{
				// The autotune flags are bits of the mode byte in the autotune struct.
				return (this.Autotune.mode & (int)AutotuneSetup.Mode.AT_ENABLED) != 0;
			}

			set
			{
				// The whole autotune struct is read, one bit of mode is changed and the struct is
				// written back. Other autotune fields therefore keep the values the module
				// reported.
				AutotuneSetup setup = this.Autotune;

				int newmode = setup.mode;

				if (value == true)
					newmode |= (int)AutotuneSetup.Mode.AT_ENABLED;
				else
					newmode &= ~(int)AutotuneSetup.Mode.AT_ENABLED;

				setup.mode = (byte)newmode;
				this.Autotune = setup;
			}
		}

		public bool AutotuneThresholdEnable
		{
			get
			{
				return (this.Autotune.mode & (int)AutotuneSetup.Mode.AT_THRESHOLD_ENABLED) != 0;
			}

			set
			{
				AutotuneSetup setup = this.Autotune;

				int newmode = setup.mode;

				if (value == true)
					newmode |= (int)AutotuneSetup.Mode.AT_THRESHOLD_ENABLED;
				else
					newmode &= ~(int)AutotuneSetup.Mode.AT_THRESHOLD_ENABLED;

				setup.mode = (byte)newmode;
				this.Autotune = setup;
			}
		}

		public SByte AutotuneThreshold
		{
			get
			{
				return this.Autotune.threshold_dBm;
			}

			set
			{
				AutotuneSetup setup = this.Autotune;

				// Only the threshold changes; mode and the other fields go back as they were read.
				setup.threshold_dBm = value;

				this.Autotune = setup;
			}
		}

		public UInt32 CommTimeout
		{
			get
			{
				uint timeout = 0;

				// The native getter reports success as a bool, while the setter below compares an
				// error code with NURAPI_OK. Both failures throw without including the native
				// code.
				if (NurApiDll.NurApiGetCommTimeout(hApi, ref timeout))
				{
					return timeout;
				}

				throw new NurApiException("Getting comm timeout failed.");
			}
			set
			{
				if (NurApiDll.NurApiSetCommTimeout(hApi, value) != (int)ErrorCodes.NURAPI_OK)
				{
					throw new NurApiException("Comm timeout set failed.");
				}
			}
		}



		#endregion

		#region Module Setup

		/// <summary>
		/// Sends the fields selected by setupFlags to the module. First it removes internal-only
		/// flag bits and checks the per-antenna arrays that the selected flags need.
		/// </summary>
		public void SetModuleSetup(Int32 setupFlags, ref ModuleSetup setup)
		{
			int org = setupFlags;

			if (hApi == INVALID_HANDLE_VALUE)
				throw new NurApiException("API not created");

			// Bits in mInternalSetupFlagMask are cleared before the native call. If the caller
			// passed any, the values before and after are logged in hex.
			setupFlags &= ~mInternalSetupFlagMask;

			if (org != setupFlags)
			{
				VLog("SetModuleSetup: detected setup flag mismatch: org = " + org.ToString("X8") + ", new = " + setupFlags.ToString("X8"));
			}



			// When its flag is selected, a missing or wrong-length array is rejected here, before
			// any native call.
			if ((setupFlags & (int)SetupSelect.PER_ANT_POWER) != 0)
			{
				if (setup.perAntPower == null || setup.perAntPower.Length != 4)
					throw new NurApiException("Invalid setup.perAntPower field");
			}

			if ((setupFlags & (int)SetupSelect.PER_ANT_OFFSET) != 0)
			{
				if (setup.perAntOffset == null || setup.perAntOffset.Length != 4)
					throw new NurApiException("Invalid setup.perAntOffset field");
			}			



			// The struct goes by reference together with its marshalled size in bytes.
			Int32 ret = NurApiDll.NurApiSetModuleSetup(hApi, (uint)setupFlags, ref setup, (uint)Marshal.SizeOf(setup));

			if (ret != 0)
				throw new NurApiException("NurApiSetModuleSetup", ret);


		}

		/// <summary>
		/// Reads the setup fields selected by setupFlags into a zeroed struct, after the same
		/// internal-bit masking as SetModuleSetup. The property getters read only the field
		/// matching the flag they asked for.
		/// </summary>
		public ModuleSetup GetModuleSetup(Int32 setupFlags)
		{
			int org = setupFlags;

			if (hApi == INVALID_HANDLE_VALUE)
				throw new NurApiException("API not created");

			setupFlags &= ~mInternalSetupFlagMask;

			if (org != setupFlags)
			{
				VLog("GetModuleSetup: detected setup flag mismatch: org = " + org.ToString("X8") + ", new = " + setupFlags.ToString("X8"));
			}


			ModuleSetup setup = default(ModuleSetup);

			// The native call fills setup by reference. A nonzero status throws, so a partly
			// filled struct is never returned.
			Int32 ret = NurApiDll.NurApiGetModuleSetup(hApi, (UInt32)setupFlags, ref setup, (uint)Marshal.SizeOf(setup));

			if (ret != 0)
				throw new NurApiException("NurApiGetModuleSetup", ret);

			return setup;
		}

		#endregion

	}
}
