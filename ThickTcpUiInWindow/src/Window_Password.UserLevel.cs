/*
 * Passes a named password level, as its number, to the Authorize overload that takes an int and
 * returns its answer.
 */
namespace ThickTcpUiInWindow
{
    /// <summary>
    /// Password levels by name.
    /// </summary>
    public enum WINDOW_PASSWORD_USERLEVEL
    {
        level1 = 1,
    }

    public partial class Window_Password
    {
        public static bool Authorize(WINDOW_PASSWORD_USERLEVEL level)
        {
            return Authorize((int)level);
        }
    }
}
