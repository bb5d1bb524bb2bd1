/*
 * Holds the one tag that a cyclic inventory interrupt reports, parsed by ParseTagIds.
 */
using Connect.Tools;
using System.Collections;

namespace Connect.Devices.RFEmbeddedPURReader
{
	public class InventoryCyclicInterruptNotification : RFEmbeddedNotification
	{
		public ArrayList Identifiers;

		public InventoryCyclicInterruptNotification (DataBuffer data)
		{
		    ArrayList ids;

		    // Skipping one byte from offset 0 puts the EPC length at byte 1 and the EPC itself
		    // from byte 2.
		    ParseTagIds.Parse(data, 1, 0, 1, out ids);

		    Identifiers = ids;
		}
	}
}
