/*
 * Declares error states, with several alias names sharing ON or OFF, and an error record struct.
 */
namespace LANROTEC.OBJComponents.Common
{
	public enum ERR_STATE
	{
		ON = 0,
		OFF = 1,
        ONCE = 2,
		ALARM = ON, HAPPENING = ON, ERR_STATE_HAPPEN = ON,
		CLEAR = OFF, NORMAL = OFF, ERR_STATE_RECOVER = OFF,
	}

    public struct ERRNO
    {
        public byte Code;
        public string Descrption;
        public bool OffIsError;
    }
}
