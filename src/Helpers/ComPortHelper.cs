/*
 * Wraps SerialPort operations in static helpers that catch exceptions and report failure through
 * return values: false, 0, an empty string or a short count. A caller opens a port with open,
 * exchanges data with the write, read and readExisting helpers, and can wait for a line-based
 * prompt with read_from_serial_until_prompt. The two FTDI helpers drive DTR and RTS. When the
 * shared static DBG_WR and DBG_RD flags are set, every call echoes outgoing data to the debug
 * output after "->" and incoming data after "<-".
 */
using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Threading;
using System.Collections.Generic;

using System.Text;

namespace KIWIMonitor.Helpers
{
    public class ComPortHelper
    {
        /// <summary>
        /// Global switches read on every call, so setting one affects all ports at once.
        /// </summary>
        public static bool DBG_WR = false;
        public static bool DBG_RD = false;

        private const byte CR = 13;
        private const byte LF = 10;
        private const byte SP = 32;

        /// <summary>
        /// Configures the port for 8 data bits with DTR and RTS cleared, keeping the parity and stop
        /// bits already set on it, then opens it; returns false on any exception, including a port
        /// name that is already in use.
        /// </summary>
        static public bool open( string  portName, SerialPort  comPort, int  baudRate )
        {
            try
            {
                comPort.PortName  = portName;
                comPort.BaudRate  = baudRate;
                comPort.DataBits  = 8;
                comPort.DtrEnable = false;
                comPort.RtsEnable = false;
                // ReadTimeout also limits each blocking ReadByte in read_from_serial_until_prompt,
                // so that method can overrun its own timeout_ms by up to three seconds.
                comPort.ReadTimeout = 3000;
                comPort.WriteTimeout = 250;
                comPort.Open();
                if (comPort.IsOpen) return true;
            }
            catch (Exception ex) { }

            return false;
        }

        

        /// <summary>
        /// Closes and then disposes the port; an exception from either call is ignored.
        /// </summary>
        static public void close( SerialPort  comPort )
        {
            try
            {
                comPort.Close();
                comPort.Dispose();
            }
            catch (Exception ex) { }
        }

        static public void  discard( SerialPort  comPort )
        {
            try
            {
                comPort.DiscardInBuffer();
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Returns str.Length on success, which counts characters rather than encoded bytes.
        /// Returns 0 when the write throws, as on a closed port or after WriteTimeout.
        /// </summary>
        static public int  write( SerialPort com_port, string str )
        {
            try
            {
                com_port.Write(str);
                if (DBG_WR)
                {

                    Debug.Write("->");
                    
                    Debug.Write(str);
                }
            }
            catch (Exception e)
            {
                return 0;
            }

            return str.Length;
        }

        /// <summary>
        /// Sends the first len bytes of buffer and returns len, or 0 on any exception; the debug
        /// echo casts each byte to a char.
        /// </summary>
        static public int  write( SerialPort  com_port, byte[] buffer, int len )
        {
            try
            {
                com_port.Write(buffer, 0, len);

                if (DBG_WR)
                { 
                
                Debug.Write("->");

                for(int i = 0; i < len; i++)
                {
                    Debug.Write((char)buffer[i]);
                }
                 }
            }
            catch (Exception e)
            {
                return 0;
            }

            return len;
        }

        /// <summary>
        /// Returns whatever is buffered right now without waiting, so an empty string means either
        /// no data or a caught exception.
        /// </summary>
        static public string  readExisting( SerialPort  com_port )
        {

            String rslt = "";

            try
            {
                rslt = com_port.ReadExisting();

                if(DBG_RD)
                {
                    if (rslt.Length > 0)
                    {
                        Debug.Write("<-");
                        Debug.Write(rslt);
                    }
                }
            }
            catch (Exception ex) { }

            return rslt;
        }

        /// <summary>
        /// Fills buffer with up to len bytes. Each pass requests only the count BytesToRead reports
        /// as already buffered, so the loop polls without blocking until len bytes arrive,
        /// timeout_ms passes or a read throws. Returns the number stored, which can be less than
        /// len: with len 10 and 4 bytes arriving before the timeout, it returns 4.
        /// </summary>
        static public int  read( SerialPort  com_port, byte[] buffer, int len, int timeout_ms )
        {
            DateTime stime = DateTime.Now;
            int  bytes_read = 0;

            bool bHeader = false;
            while (bytes_read < len)
            {
                try
                {
                    int n = com_port.Read(buffer, bytes_read, Math.Min(com_port.BytesToRead, len - bytes_read));

                    if(DBG_RD)
                    {
                        if (!bHeader)
                        {
                            Debug.Write("<-");
                            bHeader = true;
                        }

                            for (int i = bytes_read; i < bytes_read + n; i++)
                            {
                                // Printable bytes and whitespace are echoed as characters and
                                // other control bytes as their decimal value, so 0x07 prints as 7.
                                if(!Char.IsControl((Char)buffer[i]) || Char.IsWhiteSpace((Char)buffer[i]))
                                    Debug.Write((Char)buffer[i]);
                                else
                                    Debug.Write(buffer[i]);
                            }
                            
                        
                    }

                    bytes_read += n;
                }
                catch (Exception e)
                {
                    break;
                }

                // The deadline is checked only after a read attempt, so a positive len always gets
                // at least one try even when timeout_ms is 0.
                DateTime etime = DateTime.Now;
                double elapseTime = (etime - stime).TotalMilliseconds;
                if (elapseTime >= timeout_ms)
                {
                    break;
                }
            }

            return bytes_read;
        }

        /// <summary>
        /// Parser states: waiting for the CR and LF that end a line, then for the first character
        /// of the next line, then inside a prompt, message or log line.
        /// </summary>
        enum BtldrParseState
        {
            WAIT_CR, WAIT_LF, WAIT_PREFIX,
            PROMPT_FOUND, MSG_FOUND, LOG_FOUND,
        };

        /// <summary>
        /// Reads one byte at a time and returns true only when a line starts with prompt_symbol
        /// followed by a space: the bytes CR LF '$' ' ' pass through WAIT_CR, WAIT_LF, WAIT_PREFIX
        /// and PROMPT_FOUND. A line start is recognized only after CR LF, so a prompt at the very
        /// start of the stream is missed. Returns false on timeout or a read exception. When
        /// max_num_lines is positive, it also returns false if a message line ends with exactly
        /// that many lines stored, counting message and log lines together.
        /// </summary>
        static public bool  read_from_serial_until_prompt(SerialPort  com_port, char prompt_symbol = '$', int max_num_lines = 0, int timeout_ms = 3000)
        {
            List<string>  msg_lines   = new List<string> ();

            BtldrParseState  state         = BtldrParseState.WAIT_CR;
            StringBuilder   rd_buffer = new StringBuilder ();

            bool bHeader = false;

            DateTime stime = DateTime.Now;
            

            while (true)
            {
                DateTime etime = DateTime.Now;
                double elapseTime = (etime - stime).TotalMilliseconds;
                if (elapseTime >= timeout_ms)
                {
                    return false;
                }

                Byte  val;

                try
                {
                    val = (Byte)com_port.ReadByte();
                }
                catch (Exception e)
                {
                    return false;
                }

                
                if (state == BtldrParseState.WAIT_CR)
                {
                    if (val == CR) state = BtldrParseState.WAIT_LF;
                    else state = BtldrParseState.WAIT_CR;
                }
                else if (state == BtldrParseState.WAIT_LF)
                {
                    // A repeated CR keeps waiting for LF, so CR CR LF still ends a line.
                    if (val == LF) state = BtldrParseState.WAIT_PREFIX;
                    else if (val != CR) state = BtldrParseState.WAIT_CR;
                }
                else if (state == BtldrParseState.WAIT_PREFIX)
                {
                    // Only the first character of a line decides its kind. A CR here marks an
                    // empty line and goes straight back to waiting for LF.
                    if (val == prompt_symbol) state = BtldrParseState.PROMPT_FOUND;
                    else if (val == '*') { rd_buffer.Clear(); rd_buffer.Append(val); state = BtldrParseState.MSG_FOUND; }
                    else if (val == '>') { rd_buffer.Clear(); rd_buffer.Append(val); state = BtldrParseState.LOG_FOUND; }
                    else if (val == CR) state = BtldrParseState.WAIT_LF;
                    else state = BtldrParseState.WAIT_CR;
                }
                else if (state == BtldrParseState.PROMPT_FOUND)
                {
                    // Any character other than a space after the prompt symbol discards the line.
                    if (val == SP) 
                        return true;
                    else state = BtldrParseState.WAIT_CR;
                }
                else if (state == BtldrParseState.MSG_FOUND)
                {
                    if (val == CR)
                    {
                        msg_lines.Add(rd_buffer.ToString());

                        if (max_num_lines > 0 && msg_lines.Count == max_num_lines)
                        {
                            return false;
                        }

                        rd_buffer.Clear();
                        state = BtldrParseState.WAIT_LF;
                    }
                    else rd_buffer.Append(val);
                }
                else if (state == BtldrParseState.LOG_FOUND)
                {
                    if (val == CR)
                    {
                        msg_lines.Add(rd_buffer.ToString());
                        rd_buffer.Clear();
                        state = BtldrParseState.WAIT_LF;
                    }
                }
                if(DBG_RD)
                {
                    if (!bHeader)
                    {
                        Debug.Write("<-");
                        bHeader = true;
                    }

                    Debug.Write((Char)val);
                }
                
            }
        }

        /// <summary>
        /// Passing true clears DTR and false sets it; the call then blocks the thread for 100 ms.
        /// </summary>
        static public void  FTDI_setStm32BootloaderMode( SerialPort  com_port, bool  isStm32Bootloader )
        {
            com_port.DtrEnable = !isStm32Bootloader;
            Thread.Sleep(100);
        }

        static public void  FTDI_setRest( SerialPort  com_port, bool isDisable ) //STM32 On/Off включается по RTS = 0
        {
            // RtsEnable follows isDisable directly, and the call blocks for 100 ms.
            com_port.RtsEnable = isDisable;
            Thread.Sleep(100);
            
        }
    }
}
