using System;

namespace FenreTra
{
  /// <summary>
  /// Message for the module that uses AT* commands. Replies are read as an echo, then data lines,
  /// then OK or ERROR.
  /// </summary>
  internal class AtMessage_B : AtMessage
  {
    /// <summary>
    /// Construct AtMessage_B with supplied parameters
    /// </summary>
    /// <param name="command">AT command string </param>
    /// <param name="senderId">Caller-supplied ID</param>
    public AtMessage_B(string command, int senderId = 0) : base(command, senderId)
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
        if(mParseState.Equals(ParseState.RecCmd))
        {
          mResponseData += (responseBuffer + CR);
        }
        else
        {
          // In any other state the buffer is taken as the echo. Carriage returns are dropped on
          // both sides, so "AT" + CR matches an echoed "AT".
          mReadCommand = responseBuffer.Replace(CR, "");
          mReadCommand = mReadCommand.Replace(CRLF, "");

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
    /// Static constructor to create Read Version message."AT*AILVI?<cr>"
    /// </summary>
    /// <returns>AT message</returns>
    internal static AtMessage_B Create_ReadVersion()
    {
      return new AtMessage_B("AT*AILVI?" + CR);
    }

    /// <summary>
    /// Static constructor to create Read Bluetooth address message. "AT*AILBA?<cr>"
    /// </summary>
    /// <returns>AT message</returns>
    internal static AtMessage_B Create_ReadBLAddress()
    {
      return new AtMessage_B("AT*AILBA?" + CR);
    }

    /// <summary>
    /// Static constructor to create "AT*ADDM<cr>" message.
    /// </summary>
    /// <returns>AT message</returns>
    internal static AtMessage_B Create_EnterDataMode()
    {
      return new AtMessage_B("AT*ADDM" + CR);
    }

    /// <summary>
    /// Create Attention command "AT<cr>"
    /// </summary>
    /// <returns>AT message</returns>
    internal static AtMessage_B Create_AttentionCommand()
    {
      return new AtMessage_B("AT" + CR);
    }

  } //class AtMessage_B
} //namespace
