/*
 * Shared reader constants: a response-display switch, two vend/prod ID pairs, and a mutable static
 * Version that some request classes read to choose their byte layout.
 */
using System;

namespace Connect.Devices.MTIRU888Reader
{
	public class MTIRU888Consts
	{
		public const Boolean ShowResponseData = false;

		public const Int32 vend1 = 0x10c4;
		public const Int32 prod1 = 0x82cd;
		public const Int32 vend2 = 0x1325;
		public const Int32 prod2 = 0xc029;

		/// <summary>
		/// Stores MTI Drivercut
		/// </summary>
		public static Int32 Version = 0;
	}
}
