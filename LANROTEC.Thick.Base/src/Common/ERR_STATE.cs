/*
 * Error lifecycle state; the aliases map each host's names onto the same three values, so START
 * and ERROR are both ON.
 */
namespace LANROTEC.Thick.Base.Common
{
    public enum ERR_STATE
    {
        ON, OFF, ONCE,
        // The hosts' (016, 007) names.
        START = ON, ERROR = ON, END = OFF, NORMAL = OFF, MESSAGE = ONCE
    }
}
