/*
 * Wraps a SerialPort and collects received bytes in a buffer that a Mutex guards. The DataReceived
 * handler runs on a secondary thread and appends bytes there. Read removes bytes from the front of
 * the buffer for the caller. Write sends data only when the port is open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Ports;
using System.Threading;

namespace LANROTEC.ModbusModule
{
    /// <summary>
    /// 串行端口
    /// </summary>
    public class Serial
    {
        #region Mutex

        private void LockBuf()
        {
            m_bufMutex.WaitOne();
        }
        private void UnlockBuf()
        {
            m_bufMutex.ReleaseMutex();
        }

        #endregion

        private SerialPort serial = new SerialPort();
        private List<byte> in_buf = new List<byte>();
        private Mutex m_bufMutex = new Mutex();

        public Serial()
        {
            serial.DataReceived += new SerialDataReceivedEventHandler(serial_DataReceived);
        }
        /// <summary>
        /// Drains everything the port reports as available. The shared buffer is locked only while
        /// appending and trimming.
        /// </summary>
        private void serial_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            //接收数据
            int len = serial.BytesToRead;
            byte[] buf = new byte[len];
            serial.Read(buf, 0, len);
            LockBuf();
            in_buf.AddRange(buf);
            // Caps the buffer at ReadBufferSize by discarding the oldest bytes. For a 4096 limit
            // and 4100 buffered bytes, the first 4 are dropped.
            if (in_buf.Count > serial.ReadBufferSize)
            {
                in_buf.RemoveRange(0, in_buf.Count - serial.ReadBufferSize);
            }
            UnlockBuf();
        }
        public string PortName
        {
            get { return serial.PortName; }
            set { serial.PortName = value; }
        }
        public int BaudRate
        {
            get { return serial.BaudRate; }
            set { serial.BaudRate = value; }
        }
        public int DataBits
        {
            get { return serial.DataBits; }
            set { serial.DataBits = value; }
        }
        public Parity Parity
        {
            get { return serial.Parity; }
            set { serial.Parity = value; }
        }
        public StopBits StopBits
        {
            get { return serial.StopBits; }
            set { serial.StopBits = value; }
        }
        public bool IsOpen
        {
            get { return serial.IsOpen; }
        }
        /// <summary>
        /// Clears stale bytes from a previous session before the port starts raising DataReceived.
        /// </summary>
        public void Open()
        {
            LockBuf();
            in_buf.Clear();
            UnlockBuf();
            serial.Open();
        }
        /// <summary>
        /// Exceptions from closing are swallowed, so the buffer is always cleared afterwards.
        /// </summary>
        public void Close()
        {
            try
            {
                serial.Close();
            }
            catch (Exception)
            {
            }
            LockBuf();
            in_buf.Clear();
            UnlockBuf();
        }
        /// <summary>
        /// Copies at most len bytes into buffer at offset and removes them from the front of the
        /// buffer. Returns the count copied, which is 0 when nothing is buffered.
        /// </summary>
        public int Read(byte[] buffer, int offset, int len)
        {
            LockBuf();
            if (len > in_buf.Count()) len = in_buf.Count();
            if (len == 0)
            {
                UnlockBuf();
                return len;
            }
            in_buf.CopyTo(0, buffer, offset, len);
            in_buf.RemoveRange(0, len);
            UnlockBuf();
            return len;
        }
        /// <summary>
        /// A write to a closed port is silently dropped.
        /// </summary>
        public void Write(byte[] buffer, int offset, int count)
        {
            if (serial.IsOpen)
                serial.Write(buffer, offset, count);
        }


    }
}
