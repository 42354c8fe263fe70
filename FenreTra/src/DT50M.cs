/*
 * Drives a DT50-M device over a serial port by moving the link between AT command mode and data
 * mode, and holds the serial line settings it uses. Commands are wrapped as AtMessage_M objects
 * and added to the shared mCommandQueue under a lock. The two transition methods read and write
 * mPort directly, using timing and delimiter values inherited from DT50Device. Dt50SerialSettings
 * defaults to 115200 baud, 8 data bits, one stop bit, no parity and no flow control.
 */
namespace FenreTra
{
    using System;
    using System.IO.Ports;
    using System.Threading;

    /// <summary>
    /// A class to manage communication with DT50 devices
    /// </summary>
    internal class DT50M : DT50Device
    {
        /// <summary>
        /// Build new DT50 object
        /// </summary>
        internal DT50M(SerialPort port)
        {
            // With no settings passed, a fresh Dt50SerialSettings supplies the defaults (115200,
            // 8N1, no handshake).
            mDeviceClass = DT50DeviceClass.DT50M;
            mPort = port;
            mSerialSettings = new Dt50SerialSettings();
        }

        internal DT50M(SerialPort port, Dt50SerialSettings serialSettings)
        {
            mDeviceClass = DT50DeviceClass.DT50M;
            mPort = port;
            mSerialSettings = serialSettings;
        }

        protected override void QueueAtCommand(string command, int senderId)
        {
            AtMessage message = new AtMessage_M(command, senderId);
            message.mResponseTimeoutMs = mAtResponseTimeoutMs;
            // Other code may use the queue at the same time, so the add is done under a lock on
            // the queue itself.
            lock (mCommandQueue)
            {
                mCommandQueue.Add(message);
            }
        }

        protected override bool Async_AtModeTransition()
        {
            try
            {
                try
                {
                    // Input already buffered is dropped first, so the replies read below come only
                    // from the escape sequence.
                    mPort.ReadExisting();
                }
                catch (TimeoutException) { }
                // The escape sequence is written between two silent gaps, so the device can tell
                // it apart from data.
                Thread.Sleep(mAtEscapeSilenceMs);
                mPort.Write(mAtEscapeSeq);
                Thread.Sleep(mAtEscapeSilenceMs);

                // The first delimited reply can only fail the transition: an error reply ends it
                // with false. Success needs a second reply that contains OK.
                string response = mPort.ReadTo(DT50_AT_RESPONSE_DELIM);
                if (response.Contains(AtMessage.AT_RESPONSE_ERROR))
                {
                    return false;
                }

                response = mPort.ReadTo(DT50_AT_RESPONSE_DELIM);
                if (response.Contains(AtMessage.AT_RESPONSE_OK))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Any exception here, including a ReadTo timeout, is rethrown as a new exception
                // whose text starts with the device prefix.
                throw new Exception("DT50-M: Transition to AT Mode failed: " + ex.Message);
            }
        }

        protected override bool Async_DataModeTransition()
        {
            try
            {
                try
                {
                    mPort.ReadExisting();
                }
                catch (TimeoutException) { }
                AtMessage_M message = AtMessage_M.Create_EnterDataMode();
                mPort.Write(message.Command);
                DateTime start = DateTime.Now;
                AtMessage.ParseState status = AtMessage.ParseState.Incomplete;
                string response = String.Empty;

                // Replies are read one delimited line at a time, and each is parsed until the
                // message reports Complete.
                while (!status.Equals(AtMessage.ParseState.Complete))
                {
                    // Clearing the reply each pass keeps a read that timed out from parsing the
                    // previous line again.
                    response = String.Empty;
                    try
                    {
                        response = mPort.ReadTo(DT50_AT_RESPONSE_DELIM);
                    }
                    catch (TimeoutException)
                    {
                    }

                    if (!response.Equals(String.Empty))
                    {
                        status = message.parseResponse(response);
                    }

                    if (status.Equals(AtMessage.ParseState.ParseError))
                    {
                        throw new Exception("Error Parsing Device Response");
                    }

                    // A single deadline covers the whole loop, measured from just after the
                    // command is sent.
                    if (DateTime.Now - start >= TimeSpan.FromMilliseconds(mAtResponseTimeoutMs))
                    {
                        throw new Exception("Timed out waiting for Data Mode Confirmation");
                    }
                }

                // A complete reply can still be a refusal, so acceptance is checked separately.
                if (!message.CommandAccepted)
                {
                    throw new Exception("Remote device rejected command");
                }

                return true;
            }
            catch (Exception ex)
            {
                throw new Exception("DT50-M: Transition to Data Mode failed: " + ex.Message);
            }
        }
    }

    public class Dt50SerialSettings
    {
        /// <summary>
        /// These initializers can read the static defaults declared below, because static fields
        /// are set before any instance is built.
        /// </summary>
        protected int mBaud = DEFAULT_BAUD;
        protected Handshake mFlowControl = DEFAULT_FLOWCONTROL;
        protected int mDatabits = DEFAULT_DATABITS;
        protected StopBits mStopBits = DEFAULT_STOPBITS;
        protected Parity mParity = DEFAULT_PARITY;

        public static readonly int DEFAULT_BAUD = 115200;
        public static readonly Handshake DEFAULT_FLOWCONTROL = Handshake.None;
        public static readonly int DEFAULT_DATABITS = 8;
        public static readonly StopBits DEFAULT_STOPBITS = StopBits.One;
        public static readonly Parity DEFAULT_PARITY = Parity.None;

        public Dt50SerialSettings()
        {

        }

        /// <summary>
        /// The values are stored as given, with no range checks.
        /// </summary>
        public Dt50SerialSettings(int baudRate, Handshake flowControl, int dataBits, StopBits stopBits, Parity parity)
        {
            mBaud = baudRate;
            mFlowControl = flowControl;
            mDatabits = dataBits;
            mStopBits = stopBits;
            mParity = parity;
        }

        public int BaudRate
        {
            get { return mBaud; }
            set { mBaud = value; }
        }

        public Handshake FlowControl
        {
            get { return mFlowControl; }
            set { mFlowControl = value; }
        }

        public int DataBits
        {
            get { return mDatabits; }
            set { mDatabits = value; }
        }

        public StopBits StopBits
        {
            get { return mStopBits; }
            set { mStopBits = value; }
        }

        public Parity SerialParity
        {
            get { return mParity; }
            set { mParity = value; }
        }
    }
}
