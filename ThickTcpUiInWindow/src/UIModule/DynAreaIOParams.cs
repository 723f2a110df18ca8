/*
 * Lazily created shared settings object that records which window type describes IO, defaulting to
 * Window_IOTip.
 */
using System;

namespace ThickTcpUiInWindow.UIModule
{
    public class DynAreaIOParams
    {
        static DynAreaIOParams current = null;

        public static DynAreaIOParams Current
        {
            get
            {
                if (current == null)
                {
                    current = new DynAreaIOParams();
                }

                return DynAreaIOParams.current;
            }
        }

        /// <summary>
        /// Public field, so callers can replace the window type after creation.
        /// </summary>
        public Type IODespWindowType = null;

        public DynAreaIOParams()
        {
            this.IODespWindowType = typeof (Window_IOTip);
        }
    }
}
