using FenreTra;
using Xunit;

namespace DT50Tests
{
    /// <summary>How the two families' messages read the module's answers.</summary>
    public class AtMessageTests
    {
        [Fact]
        public void AnAnswerIsEchoThenDataLinesThenOk()
        {
            // Before any answer the result reads TransmissionError; the echo and each data line
            // keep the state at RecCmd until OK completes it.
            AtMessage_M message = new AtMessage_M("AT+UMRS?\r");
            Assert.Equal(AtMessage.AtCommandResult.TransmissionError, message.CommandResult);
            Assert.Equal(AtMessage.ParseState.RecCmd, message.parseResponse("AT+UMRS?"));
            Assert.Equal(AtMessage.ParseState.RecCmd, message.parseResponse("+UMRS:115200"));
            Assert.Equal(AtMessage.ParseState.RecCmd, message.parseResponse("second"));
            Assert.Equal(AtMessage.ParseState.Complete, message.parseResponse("OK"));
            Assert.True(message.CommandAccepted);
            // Data lines are kept in order, each ended with a carriage return; the echo and the OK
            // line are left out.
            Assert.Equal("+UMRS:115200\rsecond\r", message.ResponseData);
        }

        [Fact]
        public void ErrorIsARejectionEvenBesideOk()
        {
            AtMessage_B message = new AtMessage_B("AT*AMRS?\r");
            message.parseResponse("AT*AMRS?");
            // A line holding ERROR rejects the command even when it also holds OK.
            Assert.Equal(AtMessage.ParseState.Complete, message.parseResponse("OK ERROR"));
            Assert.Equal(AtMessage.AtCommandResult.CommandRejectedByDevice, message.CommandResult);
            Assert.False(message.CommandAccepted);
        }

        [Fact]
        public void AWrongEchoIsAParseErrorAndOnlyCarriageReturnsAreDropped()
        {
            AtMessage_M wrong = new AtMessage_M("AT+GMR\r");
            Assert.Equal(AtMessage.ParseState.ParseError, wrong.parseResponse("AT+GMM"));
            Assert.Equal(AtMessage.AtCommandResult.ResponseParseError, wrong.CommandResult);

            // Only carriage returns are dropped before the echo is compared, leading or trailing:
            // a line feed stays and breaks the match.
            Assert.Equal(AtMessage.ParseState.ParseError, new AtMessage_M("AT\r").parseResponse("AT\n"));
            Assert.Equal(AtMessage.ParseState.RecCmd, new AtMessage_M("AT\r").parseResponse("AT\r"));
            Assert.Equal(AtMessage.ParseState.RecCmd, new AtMessage_B("AT\r").parseResponse("\rAT\r"));
        }

        [Fact]
        public void ATimeoutIsReportedAsResponseTimeoutError()
        {
            AtMessage_M message = new AtMessage_M("AT\r");
            message.parseResponse("AT");
            message.responseTimedOut();
            Assert.Equal(AtMessage.ParseState.Timeout, message.mParseState);
            Assert.Equal(AtMessage.AtCommandResult.ResponseTimeoutError, message.CommandResult);
        }

        [Fact]
        public void PrintableStringEscapesOnlyNonPrintableCodes()
        {
            // Codes from space to tilde stay as they are; every other code is written as <0xNN> in
            // upper-case hex.
            Assert.Equal("AT~ <0x7F><0x0D><0x0A><0x1F>", new AtMessage_M("AT~ \u007f\r\n\u001f").CommandPrintable);
        }
    }
}
