using System;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;
using FenreTra;
using Xunit;

namespace DT50Tests
{
    /// <summary>The device library's jobs and rules, from a caller's side.</summary>
    public class DeviceTests
    {
        /// <summary>A stand-in option that sets a short escape, and the finder that uses it.</summary>
        private const string ShortEscape = "--escape +++ --guard 0.2";

        /// <summary>
        /// Uses the same escape as ShortEscape, so the finder's escape matches what a module
        /// started with that option expects.
        /// </summary>
        private static DT50Device.DT50Finder ShortEscapeFinder()
        {
            return new DT50Device.DT50Finder(300, "+++");
        }

        /// <summary>
        /// Polls every 50 ms until the condition holds or time runs out, then checks once more so a
        /// change at the last moment still counts.
        /// </summary>
        private static bool WaitFor(Func<bool> condition, double seconds = 10)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition() && DateTime.Now < end)
            {
                Thread.Sleep(50);
            }
            return condition();
        }

        /// <summary>Runs a search and returns its result: the handle, or null and the error.</summary>
        private static DT50Device Find(DT50Device.DT50Finder finder, Func<DT50Device.DT50Finder, bool> start, out string error)
        {
            DT50Device found = null;
            string message = null;
            ManualResetEvent done = new ManualResetEvent(false);
            // The handler is attached before the search starts, so a fast completion is not
            // missed; on failure only the message is kept.
            finder.DT50SearchComplete += (sender, isSuccess, handle, errorMessage) =>
            {
                found = isSuccess ? handle : null;
                message = errorMessage;
                done.Set();
            };
            Assert.True(start(finder));
            // A search that never reports fails here after 20 s instead of hanging the test.
            Assert.True(done.WaitOne(20000));
            error = message;
            return found;
        }

        private static DT50Device FindOn(StandIn module, bool stayInAtMode = false)
        {
            string error;
            // stayInAtMode decides which mode the returned handle is left in.
            DT50Device found = Find(ShortEscapeFinder(), finder => finder.FindDt50Async_SerialPort(new SerialPort(module.Port), new Dt50SerialSettings(), stayInAtMode), out error);
            Assert.True(found != null, error);
            return found;
        }

        private static void Connect(DT50Device device)
        {
            string errors = "";
            // Errors raised while connecting are collected so a failed wait shows them beside the
            // connection state.
            device.OnErrorMessage += (sender, error) => errors += error;
            Assert.True(device.ConnectAsync());
            Assert.True(WaitFor(() => device.IsConnected), errors + " " + device.CurrentConnectionState);
        }

        private static AtMessage SendAt(DT50Device device, string command)
        {
            AtMessage answer = null;
            // Set by the completion event whatever the result, so a rejected or timed-out command
            // still returns its message.
            device.OnAtCommandReceiveComplete += (sender, result) => answer = result;
            Assert.True(device.SendAtCommandAsync(command));
            Assert.True(WaitFor(() => answer != null));
            return answer;
        }

        private static string SendData(DT50Device device, string data)
        {
            StringBuilder received = new StringBuilder();
            device.OnReceivedData += (sender, text) => received.Append(text);
            Assert.True(device.SendSerialDataAsync(data));
            // The wait result is ignored on purpose: the caller compares the returned text, so a
            // short or extra reply shows in its assert.
            WaitFor(() => received.ToString() == data);
            return received.ToString();
        }

        private static void EnterAtMode(DT50Device device)
        {
            Assert.True(device.EnterATModeAsync());
            // EnterATModeAsync only starts the change; the mode is polled until it reads AtMode.
            Assert.True(WaitFor(() => device.CurrentDeviceMode == DT50Device.DT50DeviceMode.AtMode));
        }

        [Theory]
        [InlineData("serial port", true)]
        [InlineData("Bluetooth COM port", false)]
        public void FinderReportsAReadyHandle(string search, bool stayInAtMode)
        {
            using (StandIn module = new StandIn("NINA-B3", extra: ShortEscape))
            {
                string error;
                // A baud other than the default 115200, so the test can tell the search's settings
                // from the defaults.
                Dt50SerialSettings settings = new Dt50SerialSettings(19200, Handshake.None, 8, StopBits.One, Parity.None);
                DT50Device device = Find(ShortEscapeFinder(), finder => search == "serial port"
                    ? finder.FindDt50Async_SerialPort(new SerialPort(module.Port), settings, stayInAtMode)
                    : finder.FindDT50Async_BluetoothCom(new SerialPort(module.Port), stayInAtMode), out error);
                Assert.True(device != null, error);
                Assert.Equal(DT50Device.DT50DeviceClass.DT50M, device.DeviceClass);
                Connect(device);
                // The handle reopens the port with the search's settings (the defaults for a Bluetooth COM port).
                Assert.Equal(search == "serial port" ? 19200 : 115200, device.port.BaudRate);
                if (stayInAtMode)
                {
                    Assert.Equal(DT50Device.DT50DeviceMode.AtMode, device.CurrentDeviceMode);
                }
                else
                {
                    // The module left AT mode: what is sent comes back from its peer.
                    Assert.Equal("ping", SendData(device, "ping"));
                    // Back in AT mode, so the AT check below runs the same way in both cases.
                    EnterAtMode(device);
                }
                Assert.True(SendAt(device, "AT\r").CommandAccepted);
                device.Disconnect();
            }
        }

        [Theory]
        [InlineData("NINA-B3")]
        [InlineData("OBS421")]
        public void CreatedHandleConnectsChangesModeAndSends(string model)
        {
            using (StandIn module = new StandIn(model))
            {
                // OBS421 is the B family and the other models the M family, so each gets its
                // matching factory.
                DT50Device device = model == "OBS421"
                    ? DT50Device.CreateDT50BSerial(new SerialPort(module.Port), new Dt50SerialSettings())
                    : DT50Device.CreateDT50MSerial(new SerialPort(module.Port), new Dt50SerialSettings());
                Connect(device);
                Assert.Equal("hello", SendData(device, "hello"));
                EnterAtMode(device);
                Assert.True(SendAt(device, "AT&W\r").CommandAccepted);
                Assert.True(device.EnterDataModeAsync());
                Assert.True(WaitFor(() => device.CurrentDeviceMode == DT50Device.DT50DeviceMode.DataMode));
                Assert.Equal("again", SendData(device, "again"));
                device.Disconnect();
            }
        }

        [Fact]
        public void ErrorLogToFileWritesTheDevicesErrors()
        {
            File.Delete("DT50ErrorLog.log");
            // Nothing answers on this port, so opening it fails and the connection worker logs a
            // fatal error.
            DT50Device device = DT50Device.CreateDT50MSerial(new SerialPort("/dev/ttyUSB59"), new Dt50SerialSettings());
            device.ErrorLogToFile = true;
            Assert.True(device.ConnectAsync());
            // The log file is in the working folder; it was deleted first, so only this run's text
            // can match.
            Assert.True(WaitFor(() => File.Exists("DT50ErrorLog.log") && File.ReadAllText("DT50ErrorLog.log").Contains("Fatal Error in Connection Worker: Failed to open serial port")));
        }

        [Theory]
        [InlineData("NINA-B3", new[] { 2, 3 }, new[] { 24, 25 })]
        [InlineData("ODIN-W2", new[] { 16, 17 }, new[] { 15, 18 })]
        [InlineData("OBS421", new[] { 10, 11 }, new[] { 12, 14 })]
        public void EachModelHasItsPins(string model, int[] inputs, int[] outputs)
        {
            using (StandIn module = new StandIn(model, extra: ShortEscape))
            {
                DT50Device device = FindOn(module);
                // Pin numbers come back in the order of the inline data, inputs and outputs per
                // model.
                Assert.Equal(inputs, device.getInputPinNumbers());
                Assert.Equal(outputs, device.getOutputPinNumbers());
            }
        }

        [Fact]
        public void FinderReadsModelVersionAndAddressesOfAnMModule()
        {
            using (StandIn module = new StandIn("NINA-W1", extra: ShortEscape + " --version 3.0.1 --bt 0012F3000A0B --wifi 0012F3000A0C"))
            {
                DT50Device device = FindOn(module);
                Assert.Equal(DT50Device.DT50ModelType.NINA_W15x, device.ModuleType);
                Assert.Equal(new[] { "3.0.1", "0012F3000A0B", "0012F3000A0C" }, new[] { device.SoftwareVersion, device.BlueToothAddr, device.WIFIMACAddr });
                // Without stayInAtMode the found handle is left in data mode.
                Assert.Equal(DT50Device.DT50DeviceMode.DataMode, device.CurrentDeviceMode);

                // A second device found afterwards keeps its own, and the first keeps its.
                using (StandIn other = new StandIn("NINA-B3", "/dev/ttyUSB51", ShortEscape + " --version 3.0.2 --bt 0012F3000A0E"))
                {
                    DT50Device second = FindOn(other);
                    // A model without Wi-Fi gets an empty WIFIMACAddr, and each handle keeps its
                    // own values after a later search.
                    Assert.Equal(new[] { "3.0.2", "0012F3000A0E", "" }, new[] { second.SoftwareVersion, second.BlueToothAddr, second.WIFIMACAddr });
                    Assert.Equal(new[] { "3.0.1", "0012F3000A0B", "0012F3000A0C" }, new[] { device.SoftwareVersion, device.BlueToothAddr, device.WIFIMACAddr });
                }
            }
        }

        [Fact]
        public void FinderFindsABModuleAfterTheMProbeIsRefused()
        {
            using (StandIn module = new StandIn("OBS421", extra: ShortEscape + " --version 4.2.0 --bt 0012F3000A0D"))
            {
                // The M probe is tried first; when it is refused the finder goes on with the B
                // family's commands.
                DT50Device device = FindOn(module, true);
                Assert.Equal(DT50Device.DT50DeviceClass.DT50B, device.DeviceClass);
                // The B family's version keeps the quotes the module sends.
                Assert.Equal(new[] { "\"4.2.0\"", "0012F3000A0D" }, new[] { device.SoftwareVersion, device.BlueToothAddr });
                Assert.Equal(DT50Device.DT50DeviceMode.AtMode, device.CurrentDeviceMode);
            }
        }

        [Fact]
        public void FinderReportsTheTimeoutWhereNothingAnswers()
        {
            using (StandIn module = new StandIn("NINA-B3", extra: ShortEscape))
            {
                // With the module silent, the search fails with the M version timeout as its
                // error.
                module.Freeze();
                string error;
                Assert.Null(Find(ShortEscapeFinder(), finder => finder.FindDt50Async_SerialPort(new SerialPort(module.Port), null), out error));
                Assert.Equal("Timeout when reading Version_M", error);
            }
            // A model answer whose OK line never comes.
            using (StandIn module = new StandIn("NINA-B3", extra: ShortEscape + " --no-ok AT+GMM"))
            {
                string error;
                Assert.Null(Find(ShortEscapeFinder(), finder => finder.FindDt50Async_SerialPort(new SerialPort(module.Port), null), out error));
                // A missing OK line is reported the same way as no answer at all.
                Assert.Equal("Timeout when reading Version_M", error);
            }
        }

        [Fact]
        public void SendsAndConnectAreRefusedOutsideTheirState()
        {
            using (StandIn module = new StandIn("NINA-B3", extra: ShortEscape))
            {
                DT50Device device = FindOn(module);
                // Before ConnectAsync both kinds of send are refused.
                Assert.False(device.SendSerialDataAsync("x"));
                Assert.False(device.SendAtCommandAsync("AT\r"));
                Connect(device);
                // While connected a second connect is refused; AT commands are refused in data
                // mode and data in AT mode.
                Assert.False(device.ConnectAsync());
                Assert.False(device.SendAtCommandAsync("AT\r"));
                EnterAtMode(device);
                Assert.False(device.SendSerialDataAsync("x"));
                device.Disconnect();
                Assert.True(WaitFor(() => !device.IsConnected));
                // After Disconnect, sends are refused again.
                Assert.False(device.SendAtCommandAsync("AT\r"));
            }
        }

        [Fact]
        public void ASecondModeRequestIsRefusedWhileOneIsPending()
        {
            // No open port is needed: while one mode request is pending, a second one is refused
            // whichever mode it asks for.
            DT50Device device = DT50Device.CreateDT50MSerial(new SerialPort("/dev/ttyUSB59"), new Dt50SerialSettings());
            Assert.True(device.EnterATModeAsync());
            Assert.False(device.EnterDataModeAsync());
            Assert.False(device.EnterATModeAsync());
        }

        [Fact]
        public void ACommandWithNoAnswerTimesOut()
        {
            using (StandIn module = new StandIn("NINA-B3", extra: ShortEscape))
            {
                DT50Device device = FindOn(module, true);
                Connect(device);
                // A silent module ends the command with ResponseTimeoutError, and the completion
                // event still fires.
                module.Freeze();
                AtMessage answer = SendAt(device, "AT\r");
                Assert.Equal(AtMessage.AtCommandResult.ResponseTimeoutError, answer.CommandResult);
                Assert.False(answer.CommandAccepted);
                module.Thaw();
                device.Disconnect();
            }
        }
    }
}
