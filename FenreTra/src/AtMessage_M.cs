namespace FenreTra
{
  /// <summary>
  /// Message for the module that uses AT+ and ATO commands. Replies are read as an echo, then data
  /// lines, then OK or ERROR.
  /// </summary>
  internal class AtMessage_M : AtMessage
  {
    /// <summary>
    /// Construction of AT command 
    /// </summary>
    /// <param name="command">Command to be sent</param>
    /// <param name="senderId">Optional ID of caller</param>
    public AtMessage_M(string command, int senderId = 0) : base (command, senderId)
    {
    }

    /// <summary>
    /// Determines result of command/response exchange
    /// </summary>
    /// <param name="responseBuffer">string containing unparsed response received from device</param>
    /// <returns>parseState</returns>
    internal override ParseState parseResponse(string responseBuffer)
    {

      // Every buffer is kept here unparsed, including the echo and the final result line.
      mRawResponse += responseBuffer;

      // ERROR is tested before OK, so a buffer holding both ends the exchange as a rejection.
      if (responseBuffer.Contains(AT_RESPONSE_ERROR))
      {
        mIsError = true;
        mParseState = ParseState.Complete;
        mAtResult = AtCommandResult.CommandRejectedByDevice;
      }
      else if (responseBuffer.Contains(AT_RESPONSE_OK))
      {
        mIsError = false;
        mParseState = ParseState.Complete;
        mAtResult = AtCommandResult.CommandAcceptedByDevice;
      }
      else
      {
        // A buffer counts as data only after the echo has matched. Each one is stored with a CR
        // appended.
        if (mParseState.Equals(ParseState.RecCmd))
        {
          mResponseData += (responseBuffer + CR);
        }
        else
        {
          // In any other state the buffer is taken as the echo. Only CR is removed before
          // comparing, so an echo still holding a line feed sets ParseError.
          mReadCommand = responseBuffer.Replace(CR, "");

          if (!mCommand.Replace(CR, "").Equals(mReadCommand))
          {
            mParseState = ParseState.ParseError;
            mAtResult = AtCommandResult.ResponseParseError;
          }
          else
          {
            mParseState = ParseState.RecCmd;
          }
        }
      }
      return mParseState;
    }

    /// <summary>
    /// Static constructor to create Read Version message. "AT+GMR<cr>"
    /// </summary>
    /// <returns>AT message</returns>
    public static AtMessage_M Create_ReadVersion()
    {
      return new AtMessage_M("AT+GMR" + CR);
    }

    /// <summary>
    /// Static constructor to create Read Bluetooth address message. "AT+UMLA=1<cr>"
    /// </summary>
    /// <returns>AT message</returns>
    public static AtMessage_M Create_ReadBLAddress()
    {
      return new AtMessage_M("AT+UMLA=1" + CR);
    }

    /// <summary>
    /// Static constructor to create Read Wi-Fi address message. "AT+UMLA=2<cr>"
    /// </summary>
    /// <returns>AT message</returns>
    public static AtMessage_M Create_ReadWIFIAddress()
    {
      return new AtMessage_M("AT+UMLA=2" + CR);
    }

    /// <summary>
    /// Ask device to tell its product code. Normally this will be MarksmanX
    /// </summary>
    /// <returns></returns>
    public static AtMessage_M Create_ReadModel()
    {
      return new AtMessage_M("AT+GMM" + CR);
    }

    /// <summary>
    /// Static constructor to create "ATO<cr>" message. This puts the MarksmanX device into data mode (exit from command mode).
    /// </summary>
    /// <returns>AT message</returns>
    public static AtMessage_M Create_EnterDataMode()
    {
      return new AtMessage_M("ATO" + CR);
    }
  } //class AtMessage_M
} //namespace
