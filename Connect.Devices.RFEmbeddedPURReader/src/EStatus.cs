/*
 * Result codes from the reader. The enum is backed by byte, so a payload byte casts straight to
 * it.
 */
namespace Connect.Devices.RFEmbeddedPURReader
{
	public enum EStatus : byte
	{
		RFE_RET_SUCCESS = 0x00,
	    RFE_RET_RESULT_PENDING = 0x01,
	    RFE_RET_ERR_OP_NOT_SUPPORTED = 0x50,
	    RFE_RET_ERR_UNKOWN_ERR, // =0x51
	    RFE_RET_ERR_ON_EXEC_OP, // =0x52
	    RFE_RET_ERR_COULD_NOT_WRITE, // =0x53
	    RFE_RET_ERR_WRONG_PARAM_COUNT, // =0x54
	    RFE_RET_ERR_WRONG_PARAM, // =0x55
	    /// <summary>
	    /// Tag access failures form their own block from 0xA0, apart from the command errors that
	    /// start at 0x50.
	    /// </summary>
	    RFE_RET_TMI_TAG_UNREACHABLE = 0xA0,
	    RFE_RET_TMI_MEM_OVERRUN, // =0xA1
	    RFE_RET_TMI_MEM_LOCKED, // =0xA2
	    RFE_RET_TMI_INSUFFICIENT_POWER, // =0xA3
	    RFE_RET_TMI_WRONG_PASSWORD // =0xA4
    }
}
