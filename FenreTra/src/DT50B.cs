namespace FenreTra
{
    using SerialPort = System.IO.Ports.SerialPort;
    using System;

    /// <summary>
    /// DT50_B extends the DT50Device class.  It is responsible for providing the device subclass interfaces to the command and message classes.
    /// </summary>
    internal class DT50B : DT50Device
    {

        /// <summary>
        /// Class constructor, initializes a generic serial settings struct and takes a serial port as an argument
        /// </summary>
        /// <param name="port"></param>
        internal DT50B(SerialPort port) {
            // Without custom settings, the port is paired with a default Dt50SerialSettings
            // instance.
            this.mDeviceClass = DT50Device.DT50DeviceClass.DT50B;
            this.mPort = port;
            this.mSerialSettings = new Dt50SerialSettings(); 
        }

        /// <summary>
        /// Class constructor that takes and accepts a custom serial connection settings struct and an AT mode serial port
        /// </summary>
        /// <param name="port">DT50 AT mode serial port</param>
        /// <param name="serialSettings">DT50 Serial port settings</param>
        internal DT50B(SerialPort port, Dt50SerialSettings serialSettings)
        {
            this.mDeviceClass = DT50Device.DT50DeviceClass.DT50B;
            this.mPort = port;
            this.mSerialSettings = serialSettings;
        }

        /// <summary>
        /// See documentation in DT50Device
        /// </summary>
        /// <param name="command">DT50 AT command string to be transmitted by WriteCommand</param>
        /// <param name="senderId">Unique identifier for queued commands</param>
        protected override void QueueAtCommand(string command, int senderId)
        {
            // The message is built outside the lock, and the lock is held only for the list add.
            // Every other access to mCommandQueue must lock on the same list.
            AtMessage cmd = new AtMessage_B(command, senderId);
            cmd.mResponseTimeoutMs = mAtResponseTimeoutMs;
            lock (mCommandQueue)
            {
                mCommandQueue.Add(cmd);
            }
        }

        /// <summary>
        /// See documentation in DT50Device
        /// </summary>
        /// <returns>True if the transition was successful</returns>
        protected override bool Async_AtModeTransition()
        {
            // Every failure inside this block, including timeout and parse errors, is rethrown as
            // one exception with a "DT50-M" prefix. The method therefore returns true or throws,
            // and never returns false.
            try
            {
                // clear any char buffered on the port
                try
                {
                    mPort.ReadExisting();
                }
                catch (TimeoutException) { }

                // Pause for silence
                System.Threading.Thread.Sleep(mAtEscapeSilenceMs);

                // Sending escape sequence
                mPort.Write(mAtEscapeSeq);

                // Pause for silence
                System.Threading.Thread.Sleep(mAtEscapeSilenceMs);

                // Create a AT attention command
                AtMessage_B atAttention = AtMessage_B.Create_AttentionCommand();

                // Send ATT (Attention) to see if we are in AT mode
                mPort.Write(atAttention.Command);

                // Prepare parsing objects
                AtMessage.ParseState result = AtMessage.ParseState.Incomplete;
                // The timeout is measured from here, after both silence pauses and the writes, so
                // the total wait can exceed mAtResponseTimeoutMs.
                DateTime start = DateTime.Now;
                string rawResponse = string.Empty;
                // Parse the response until the DT50 acknowledges that it has entered AT mode
                while (!result.Equals(AtMessage.ParseState.Complete))
                {
                    rawResponse = string.Empty;
                    try
                    {
                        // Read errors are swallowed, and each one counts as an empty read. The
                        // loop can only end on Complete, ParseError or the elapsed-time check, so
                        // a silent port ends at the timeout.
                        rawResponse = mPort.ReadTo(DT50_AT_RESPONSE_DELIM);
                    }
                    catch (Exception)
                    {

                    }

                    // Empty reads are not parsed, so the state from the last real response carries
                    // over.
                    if (!rawResponse.Equals(string.Empty))
                    {
                        result = atAttention.parseResponse(rawResponse);
                    }

                    if (result.Equals(AtMessage.ParseState.ParseError))
                    {
                        throw new Exception("Unable to verify AT mode");
                    }

                    if (DateTime.Now - start >= TimeSpan.FromMilliseconds(mAtResponseTimeoutMs))
                    {
                        throw new Exception("Timed out while verifying AT mode");
                    }
                }

                // Unlike the data-mode transition, this does not check CommandResult. Reaching
                // Complete is enough, even if the device replied with an error.
                return true;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("DT50-M: Transition to AT Mode failed: {0}", ex.Message));
            }
        }

        /// <summary>
        /// See documentation in DT50Device
        /// </summary>
        /// <returns>True if the transition was successful</returns>
        protected override bool Async_DataModeTransition()
        {
            try
            {
                // Create a command to enter data mode
                AtMessage_B enterDataMode = AtMessage_B.Create_EnterDataMode();
                // No flush or escape pause happens first. The command is sent while the modem is
                // assumed to already be in AT mode.
                mPort.Write(enterDataMode.Command);

                // Prepare parsing objects
                AtMessage.ParseState result = AtMessage.ParseState.Incomplete;
                DateTime start = DateTime.Now;
                string rawResponse = string.Empty;

                // Parse the response until the DT50 acknowledges that it has entered data mode
                while (!result.Equals(AtMessage.ParseState.Complete))
                {
                    rawResponse = string.Empty;

                    try
                    {
                        // Try to read a response from the port
                        rawResponse = mPort.ReadTo(DT50_AT_RESPONSE_DELIM);
                    }
                    catch (Exception) { /* just catch serial over/underflow */ }

                    // Only non-empty reads are parsed. An empty read leaves the state unchanged
                    // and falls through to the timeout check.
                    if (!rawResponse.Equals(string.Empty))
                    {
                        // Once a response is read, try to parse it
                        result = enterDataMode.parseResponse(rawResponse);
                    }

                    if (result.Equals(AtMessage.ParseState.ParseError))
                    {
                        throw new Exception("Error Parsing Device Response");
                    }

                    // Checked after each read attempt. How long the loop waits overall therefore
                    // also depends on the port's ReadTimeout.
                    if (DateTime.Now - start >= TimeSpan.FromMilliseconds(mAtResponseTimeoutMs))
                    {
                        throw new Exception("Timed out waiting for Data Mode Confirmation");
                    }

                }

                // Reaching Complete only means a full reply was parsed. The device may still have
                // rejected the command, so the result is checked separately.
                if (!(enterDataMode.CommandResult.Equals(AtMessage.AtCommandResult.CommandAcceptedByDevice)))
                {
                    throw new Exception("Remote device rejected command");
                }
                return true;
            }
            catch (Exception ex)
            {
                // Wraps the inner message. The original exception type and stack trace are lost.
                throw new Exception(String.Format("DT50-M: Transition to Data Mode failed: {0}", ex.Message));
            }
        }

    }
}
