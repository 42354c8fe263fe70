namespace FenreTra
{
    using System;
    using System.Linq;

    /// <summary>
    /// Base class that defines responses, commands, timeouts and result enums for AT mode operations on the DT50 M-Bus transmitter
    /// </summary>
    public abstract class AtMessage
    {
        /// <summary>
        /// Static field containing standard response string defined by DT50 for successful command execution
        /// </summary>
        public static readonly string AT_RESPONSE_OK = "OK";

        /// <summary>
        /// Static field indicating a generic error response from the device. 
        /// </summary>
        public static readonly string AT_RESPONSE_ERROR = "ERROR";

        /// <summary>
        /// Carriage return, which ends every command sent to the device
        /// </summary>
        protected static readonly string CR = "\r";

        /// <summary>
        /// Carriage return and line feed
        /// </summary>
        protected static readonly string CRLF = "\r\n";

        /// <summary>
        /// Command response tag that represents the result of every command sent to the DT50's M-Bus transmitter
        /// </summary>
        public enum AtCommandResult
        {
            /// <summary>
            /// A transmission or serial error occurred when trying to communicate with the device's M-Bus transmitter
            /// </summary>
            TransmissionError,

            /// <summary>
            /// The response could not be parsed by the device library
            /// </summary>
            ResponseParseError,

            /// <summary>
            /// The response from the DT50's M-Bus transmitter timed out
            /// </summary>
            ResponseTimeoutError,

            /// <summary>
            /// The DT50's M-Bus transmitter successfully interpretted and acted on the sent command
            /// </summary>
            CommandAcceptedByDevice,

            /// <summary>
            /// The DT50's M-Bus transmitter did not interpret or act on the sent command
            /// </summary>
            CommandRejectedByDevice
        }
    
        /// <summary>
        /// Only subclasses in this assembly construct messages. The response fields keep their
        /// empty defaults and the result stays TransmissionError until a parse or timeout updates
        /// them.
        /// </summary>
        internal AtMessage(string command, int senderId)
        {
            this.mCommand = command;
            this.mSenderId = senderId;
        }

        /// <summary>
        /// Gets the sender id of this message.  Usefull for keeping 
        /// track of momentary message objects
        /// </summary>
        public int SenderId
        {
            get
            {
                return this.mSenderId;
            }
        }

        /// <summary>
        /// Gets the command message, escaped with (0x%02X)
        /// </summary>
        public string CommandPrintable
        {
            get
            {
                return GetPrintableString(this.mCommand);
            }
        }

        /// <summary>
        /// Gets the command response, escaped with (0x%02X)
        /// </summary>
        public string ResponseDataPrintable
        {
            get
            {
                return GetPrintableString(this.mResponseData);
            }
        }

        /// <summary>
        /// Gets the command message
        /// </summary>
        public string Command
        {
            get
            {
                return this.mCommand;
            }
        }

        /// <summary>
        /// Gets the command response
        /// </summary>
        public string ResponseData
        {
            get
            {
                return this.mResponseData;
            }
        }

        /// <summary>
        /// Gets the command transmission result (enum)
        /// </summary>
        public AtCommandResult CommandResult
        {
            get
            {
                return this.mAtResult;
            }
        }

        /// <summary>
        /// Gets a flag indicated that the device successfully executed the requested command
        /// </summary>
        public bool CommandAccepted
        {
            get
            {
                // Only CommandAcceptedByDevice counts as accepted. A timeout, parse failure or an
                // unsent message all read as false.
                return this.mAtResult.Equals(AtCommandResult.CommandAcceptedByDevice);
            }
        }

        /// <summary>
        /// Called with each delimiter-terminated chunk read from the port. The returned state
        /// decides whether the caller keeps reading, stops, or throws.
        /// </summary>
        internal abstract ParseState parseResponse(string responseBuffer);

        /// <summary>
        /// Sets both the parse state and the result, so a timed-out message reports
        /// ResponseTimeoutError rather than the default TransmissionError.
        /// </summary>
        internal void responseTimedOut() 
        {
            mParseState = ParseState.Timeout;
            mAtResult = AtCommandResult.ResponseTimeoutError;
        }

        protected static string GetPrintableString(string withNonprintableChars)
        {
            string result = "";
            foreach (char c in withNonprintableChars)
            {
                // Codes below 32 and above 126 are escaped; '~' (126) is printable. For example,
                // a carriage return becomes <0x0D> and "OK\r\n" prints as OK<0x0D><0x0A>.
                if (c < 32 || c > 126)
                {
                    // Builds the result by repeated concatenation, so the cost grows with the
                    // square of the input length. A null argument throws when the loop starts.
                    result = result + string.Format("<0x{0:X2}>", (int)c);
                }
                else
                    result = result + c;
            }
            return result;
        }

        internal enum ParseState
        {
            Incomplete,
            ParseError,
            RecCmd,
            RecData,
            Complete,
            Timeout
        }

        // message fields
        protected string mCommand = "";
        protected string mRawResponse = "";
        protected bool mIsError = false;
        internal ParseState mParseState = ParseState.Incomplete;
        protected string mReadCommand = "";
        protected string mResponseData = "";
        protected int mSenderId = 0;
        /// <summary>
        /// How long the connection worker waits for this command's response, set when it is queued
        /// </summary>
        internal int mResponseTimeoutMs = 0;
        /// <summary>
        /// Starts as TransmissionError, so a message that was never sent or parsed reports a
        /// transmission error.
        /// </summary>
        protected AtCommandResult mAtResult = AtCommandResult.TransmissionError;
    }
}
