using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using DT50WindowsConnector;
using FenreTra;
using Xunit;

namespace DT50Tests
{
    /// <summary>The program's jobs, done from its Main window as a user does them.</summary>
    public class ProgramTests
    {
        private static StringBuilder ReceiveData()
        {
            StringBuilder received = new StringBuilder();
            // Hooks whatever Main.mDt50 holds at the time of the call, so call this after the
            // connect has set it.
            Main.mDt50.OnReceivedData += (sender, data) => received.Append(data);
            return received;
        }

        [Fact]
        public void StartListsThePortsWithNoTerminatorAndTheSavedSettings()
        {
            // Set before the window is built, because the saved settings are read when it starts.
            DT50WindowsConnector.Properties.Settings.Default.LastBaud = "19200";
            using (MainWindow window = new MainWindow())
            {
                string[] listed = Ui.Call(() => window.Get<ComboBox>("cbComPort").Items.Cast<string>().ToArray());
                // The list is exactly SerialPort.GetPortNames(), in the same order.
                Assert.Equal(SerialPort.GetPortNames(), listed);
                Assert.Equal("None", window.Text("cbTerminChar"));
                Assert.Equal(19200, window.Form.mSerialSettings.BaudRate);
            }
        }

        [Fact]
        public void RefreshListsAPortThatAppearedSinceStart()
        {
            using (MainWindow window = new MainWindow())
            using (StandIn module = new StandIn("NINA-B3", "/dev/ttyUSB51"))
            {
                ComboBox ports = window.Get<ComboBox>("cbComPort");
                // The port was created after the window, so it is listed only after Refresh.
                Assert.DoesNotContain(module.Port, Ui.Call(() => ports.Items.Cast<string>().ToArray()));
                window.Click("bRefreshCom");
                Assert.Contains(module.Port, Ui.Call(() => ports.Items.Cast<string>().ToArray()));
            }
        }

        [Theory]
        [InlineData("NINA-B3", "Discover : Found DT50-M", DT50Device.DT50ModelType.NINA_B31x, "2.1.0")]
        [InlineData("NINA-W1", "Discover : Found DT50-M", DT50Device.DT50ModelType.NINA_W15x, "2.1.0")]
        [InlineData("ODIN-W2", "Discover : Found DT50-M", DT50Device.DT50ModelType.ODIN_W26x, "2.1.0")]
        [InlineData("OBS421", "Discovery : Found DT50-B", DT50Device.DT50ModelType.OBS421, "\"2.1.0\"")]
        public void ConnectFindsEachModelAndConnects(string model, string found, DT50Device.DT50ModelType type, string version)
        {
            using (StandIn module = new StandIn(model))
            using (MainWindow window = new MainWindow())
            {
                window.Connect(module.Port);
                string log = window.Log;
                // The discovery line comes before "Connecting..." and that before "Connected"; the
                // M and B families word the found line differently.
                Assert.True(log.IndexOf(found) < log.IndexOf("Connecting...") && log.IndexOf("Connecting...") < log.IndexOf("Connected"), log);
                Assert.Equal(type, Main.mDt50.ModuleType);
                Assert.Equal(version, Main.mDt50.SoftwareVersion);
                Assert.Equal("D4CA6E000001", Main.mDt50.BlueToothAddr);
                // Once connected, Close Port is enabled and Connect is not.
                Assert.True(Ui.Call(() => window.Get<Button>("bClosePort").Enabled && !window.Get<Button>("bConnect").Enabled));
            }
        }

        [Fact]
        public void ConnectDoesNothingWithoutAPortAndFailsWhereNothingAnswers()
        {
            using (StandIn module = new StandIn("NINA-B3"))
            using (MainWindow window = new MainWindow())
            {
                // With no port chosen, Connect logs nothing and stays enabled.
                window.Click("bConnect");
                Assert.Equal("", window.Log);
                Assert.True(Ui.Call(() => window.Get<Button>("bConnect").Enabled));

                module.Freeze();
                window.Choose("cbComPort", module.Port);
                window.Click("bConnect");
                // A silent module ends in the finder's timeout text; Connect is enabled again and
                // Main.mDt50 stays null.
                Assert.True(window.WaitForLog("Discovery : Failed to find DT50: Timeout when reading Version_M"), window.Log);
                Assert.True(Ui.Call(() => window.Get<Button>("bConnect").Enabled));
                Assert.Null(Main.mDt50);
            }
        }

        [Fact]
        public void DataModeSendsTheTypedTextAndShowsWhatComesBack()
        {
            using (StandIn module = new StandIn("NINA-B3"))
            using (MainWindow window = new MainWindow())
            {
                window.Connect(module.Port);
                StringBuilder received = ReceiveData();
                window.Send("nina");
                Assert.True(Ui.WaitFor(() => received.ToString() == "nina"), received.ToString());
                // Both the sent and the received text are logged; the received line may come
                // later, so it is waited for.
                Assert.Contains("SND <<<  : nina", window.Log);
                Assert.True(window.WaitForLog("RCV >>> : nina"), window.Log);

                // Typed escapes are expanded before sending: \r goes out as one carriage return.
                window.Send(@"\r");
                Assert.True(Ui.WaitFor(() => received.ToString() == "nina\r"), received.ToString());
            }
        }

        [Fact]
        public void SendAddsTheChosenTerminator()
        {
            using (StandIn module = new StandIn("NINA-B3"))
            using (MainWindow window = new MainWindow())
            {
                window.Connect(module.Port);
                StringBuilder received = ReceiveData();
                // The chosen terminator is appended to the text: CR adds \r, CR+LF adds \r\n.
                window.Send("a", "CR");
                window.Send("b", "CR+LF");
                Assert.True(Ui.WaitFor(() => received.ToString() == "a\rb\r\n"), received.ToString());
            }
        }

        [Fact]
        public void CommandButtonEntersAtModeAndEnablesTheIoAndModuleSettings()
        {
            using (StandIn module = new StandIn("NINA-B3"))
            using (MainWindow window = new MainWindow())
            {
                window.Connect(module.Port);
                // The I/O group is disabled in data mode; entering AT mode enables it and the
                // module settings menu.
                Assert.False(Ui.Call(() => window.Get<GroupBox>("gbIoContainer").Enabled));
                window.EnterAtMode();
                Assert.True(Ui.Call(() => window.Get<GroupBox>("gbIoContainer").Enabled));
                Assert.True(Ui.Call(() => window.Get<ToolStripMenuItem>("serialBlueToothSettingsToolStripMenuItem").Enabled));
            }
        }

        [Fact]
        public void AtCommandsAreLoggedAcceptedRejectedOrTimedOut()
        {
            using (StandIn module = new StandIn("NINA-B3"))
            using (MainWindow window = new MainWindow())
            {
                window.Connect(module.Port);
                window.EnterAtMode();
                window.Send("AT+GMR");
                Assert.True(window.WaitForLog("Response data: \r\n\t\t2.1.0"), window.Log);
                // In AT mode the typed command is sent with a carriage return added, shown as
                // <0x0D>, even with the terminator left at None.
                Assert.Contains("Command accepted\n\tCMD:\n\t\tAT+GMR<0x0D>", window.Log);

                // An unknown command is logged as rejected.
                window.Send("AT+FOO");
                Assert.True(window.WaitForLog("Command rejected by remote device.\r\n\tCMD:\r\n\t\tAT+FOO<0x0D>"), window.Log);

                module.Freeze();
                // With the module silent, the command is logged as timed out.
                window.Send("AT");
                Assert.True(window.WaitForLog("Timed out waiting for device response.\r\n\tCMD:\r\n\t\tAT<0x0D>"), window.Log);
            }
        }

        [Fact]
        public void DataButtonReturnsToDataMode()
        {
            using (StandIn module = new StandIn("OBS421"))
            using (MainWindow window = new MainWindow())
            {
                window.Connect(module.Port);
                window.EnterAtMode();
                window.Click("bDataMode");
                // Back in data mode the I/O group is disabled again and typed text goes out as
                // data.
                Assert.True(window.WaitForLog("Device Entered Data Mode"), window.Log);
                Assert.False(Ui.Call(() => window.Get<GroupBox>("gbIoContainer").Enabled));
                StringBuilder received = ReceiveData();
                window.Send("back");
                Assert.True(Ui.WaitFor(() => received.ToString() == "back"), received.ToString());
            }
        }

        [Theory]
        [InlineData("NINA-B3", "--input 2=1 --input 3=0")]
        [InlineData("OBS421", "--input 10=0 --input 11=1")]
        public void RunIoConfigurationReadsTheFourLevels(string model, string inputs)
        {
            using (StandIn module = new StandIn(model, extra: inputs))
            using (MainWindow window = new MainWindow())
            {
                window.Connect(module.Port);
                window.EnterAtMode();
                window.Click("tbConfigIO");
                // The wait is on the last output box having text, for up to 20 s.
                Assert.True(Ui.WaitFor(() => window.Get<ComboBox>("tbOutputIO2").Text != "", 20), window.Log);
                string[] levels = { window.Text("tbInputIO1"), window.Text("tbInputIO2"), window.Text("tbOutputIO1"), window.Text("tbOutputIO2") };
                string expected = model == "OBS421" ? "OFF ON OFF OFF" : "ON OFF OFF OFF";
                Assert.Equal(expected, string.Join(" ", levels));
            }
        }

        [Fact]
        public void ReadIoShowsThatInputsLevel()
        {
            using (StandIn module = new StandIn("ODIN-W2", extra: "--input 16=1 --input 17=1 --input 15=2"))
            using (MainWindow window = new MainWindow())
            {
                window.Connect(module.Port);
                window.EnterAtMode();
                window.Click("tbConfigIO");
                Assert.True(Ui.WaitFor(() => window.Get<ComboBox>("tbOutputIO2").Text != "", 20), window.Log);
                // Index 0 reads OFF, so each read that finds level 1 shows a change, and reading
                // one input leaves the other box alone.
                Ui.Do(() => window.Get<ComboBox>("tbInputIO1").SelectedIndex = 0);
                Ui.Do(() => window.Get<ComboBox>("tbInputIO2").SelectedIndex = 0);
                window.Click("tbGPIORead1");
                Assert.True(Ui.WaitFor(() => window.Get<ComboBox>("tbInputIO1").Text == "ON"), window.Log);
                Assert.Equal("OFF", window.Text("tbInputIO2"));
                window.Click("tbGPIORead2");
                Assert.True(Ui.WaitFor(() => window.Get<ComboBox>("tbInputIO2").Text == "ON"), window.Log);

                // A level other than 0 or 1 clears the box.
                window.Choose("tbOutputIO1", "ON");
                // Pin 15 is output 1 on ODIN-W2 and reads as 2, so the answer to this typed read
                // leaves tbOutputIO1 with no selection.
                window.Send("AT+UGPIOR=15");
                Assert.True(Ui.WaitFor(() => window.Get<ComboBox>("tbOutputIO1").SelectedIndex == -1), window.Log);
            }
        }

        [Fact]
        public void WriteIoSetsTheOutputsOnTheModule()
        {
            using (StandIn module = new StandIn("NINA-B3"))
            using (MainWindow window = new MainWindow())
            {
                window.Connect(module.Port);
                window.EnterAtMode();
                window.Click("tbConfigIO");
                Assert.True(Ui.WaitFor(() => window.Get<ComboBox>("tbOutputIO2").Text != "", 20), window.Log);
                window.Choose("tbOutputIO1", "ON");
                window.Click("tbGPIOWrite1");
                window.Choose("tbOutputIO2", "ON");
                window.Click("tbGPIOWrite2");
                // The boxes go back to OFF after the writes, so only the typed reads of pins 24
                // and 25 can turn them ON again.
                window.Choose("tbOutputIO1", "OFF");
                window.Choose("tbOutputIO2", "OFF");
                window.Send("AT+UGPIOR=24");
                window.Send("AT+UGPIOR=25");
                Assert.True(Ui.WaitFor(() => window.Get<ComboBox>("tbOutputIO2").Text == "ON", 20), window.Log);
                Assert.Equal("ON", window.Text("tbOutputIO1"));
            }
        }

        [Fact]
        public void ClosePortDisconnectsAndConnectWorksAgain()
        {
            using (StandIn module = new StandIn("NINA-W1"))
            using (MainWindow window = new MainWindow())
            {
                window.Connect(module.Port);
                window.Click("bClosePort");
                // Close Port logs the Disconnected state and re-enables Connect; the log is
                // cleared so the second connection starts from an empty log.
                Assert.True(window.WaitForLog("ConnectionState : Disconnected"), window.Log);
                Assert.True(Ui.Call(() => window.Get<Button>("bConnect").Enabled));
                Ui.Do(() => window.Get<RichTextBox>("tbOutput").Clear());
                window.Connect(module.Port);
            }
        }

        [Fact]
        public void ClearEmptiesTheLog()
        {
            using (StandIn module = new StandIn("NINA-B3"))
            using (MainWindow window = new MainWindow())
            {
                window.Connect(module.Port);
                window.Click("bClearOutput");
                Assert.Equal("", window.Log);
            }
        }

        [Theory]
        [InlineData("NINA-B3")]
        [InlineData("OBS421")]
        public void ModuleSettingsReadsAndSetsTheModulesUart(string model)
        {
            using (StandIn module = new StandIn(model))
            using (MainWindow window = new MainWindow())
            {
                window.Connect(module.Port);
                window.EnterAtMode();
                window.Click("serialBlueToothSettingsToolStripMenuItem");
                ModuleSetting dialog = Ui.WaitForForm<ModuleSetting>();
                // The dialog first reads the module's UART: 115200, 8, 1, None, CTS/RTS here.
                Assert.True(Ui.WaitFor(() => dialog.BlueToothBaudrate.Text == "115200"), window.Log);
                Assert.Equal("8 1 None CTS/RTS", Ui.Call(() => string.Join(" ", dialog.BlueToothDataBits.Text,
                    dialog.BlueToothStopBits.Text, dialog.BlueToothParity.Text, dialog.BlueToothFlow.Text)));
                Ui.Do(() =>
                {
                    dialog.BlueToothBaudrate.SelectedItem = "9600";
                    dialog.BlueToothParity.SelectedItem = "Odd";
                    dialog.BlueToothFlow.SelectedItem = "None";
                    // Set closes the dialog and sends the model's own command: AT*AMRS= for
                    // OBS421, AT+UMRS= for the others.
                    Ui.Field<Button>(dialog, "SetParameter").PerformClick();
                });
                Assert.False(Ui.Call(() => dialog.Visible));
                Assert.True(window.WaitForLog("AtResponse : Command accepted\r\n\tCMD:\r\n\t\tAT" + (model == "OBS421" ? "*AMRS=" : "+UMRS=")), window.Log);

                window.Click("serialBlueToothSettingsToolStripMenuItem");
                ModuleSetting again = Ui.WaitForForm<ModuleSetting>();
                // Reopening reads the new values back from the module.
                Assert.True(Ui.WaitFor(() => again.BlueToothBaudrate.Text == "9600"), window.Log);
                Assert.Equal("Odd None", Ui.Call(() => again.BlueToothParity.Text + " " + again.BlueToothFlow.Text));
                Ui.Do(() => Ui.Field<Button>(again, "CancelSetting").PerformClick());
                Assert.False(Ui.Call(() => again.Visible));
            }
        }

        [Fact]
        public void SerialPortSettingsAppliesAndSavesThem()
        {
            using (StandIn module = new StandIn("NINA-B3"))
            {
                using (MainWindow window = new MainWindow())
                {
                    window.Connect(module.Port);
                    Ui.Post(() => window.Get<ToolStripMenuItem>("serialPortSettingsToolStripMenuItem").PerformClick());
                    SerialPortSetting dialog = Ui.WaitForForm<SerialPortSetting>();
                    // The dialog opens with the current settings' baud.
                    Assert.Equal(window.Form.mSerialSettings.BaudRate.ToString(), Ui.Call(() => dialog.SerialPortBaudrate.Text));
                    Ui.Do(() => dialog.SerialPortBaudrate.SelectedItem = "9600");
                    Ui.Do(() => Ui.Field<Button>(dialog, "SerialPortOK").PerformClick());
                    Assert.True(Ui.WaitFor(() => !dialog.Visible));
                    // OK applies the new baud to the open port at once.
                    Assert.Equal(9600, Main.mDt50.port.BaudRate);

                    Ui.Post(() => window.Get<ToolStripMenuItem>("serialPortSettingsToolStripMenuItem").PerformClick());
                    dialog = Ui.WaitForForm<SerialPortSetting>();
                    Ui.Do(() => dialog.SerialPortBaudrate.SelectedItem = "4800");
                    // Cancel leaves the 9600 applied by OK.
                    Ui.Do(() => Ui.Field<Button>(dialog, "SerialPortCancel").PerformClick());
                    Assert.True(Ui.WaitFor(() => !dialog.Visible));
                }
                // Reload reads the stored values back, so the new window sees what OK saved, not
                // what Cancel chose.
                DT50WindowsConnector.Properties.Settings.Default.Reload();
                using (MainWindow restarted = new MainWindow())
                {
                    Assert.Equal(9600, restarted.Form.mSerialSettings.BaudRate);
                }
            }
        }

        [Fact]
        public void AboutOpensItsDialog()
        {
            using (MainWindow window = new MainWindow())
            {
                Ui.Post(() => window.Get<ToolStripMenuItem>("aboutToolStripMenuItem1").PerformClick());
                About about = Ui.WaitForForm<About>();
                Ui.Do(() => about.Close());
            }
        }

        [Fact]
        public void TheFourGuidesStandBesideTheProgram()
        {
            // The guides are looked for in a Documents folder beside the program's assembly; each
            // must start with the PDF header.
            string documents = Path.Combine(Path.GetDirectoryName(typeof(Main).Assembly.Location), "Documents");
            foreach (string guide in new[] { "QuickStartGuide_DT50", "QuickStartGuide_DT50M", "DT50_AT_Command_Reference_Guide", "DT50M_AT_Command_Reference_Guide" })
            {
                Assert.StartsWith("%PDF", File.ReadAllText(Path.Combine(documents, guide + ".pdf")));
            }
        }

        [Fact]
        public void CloseEndsTheProgram()
        {
            using (MainWindow window = new MainWindow())
            {
                window.Click("closeDT50BluetoothToolStripMenuItem");
                Assert.True(Ui.Call(() => window.Form.IsDisposed));
            }
        }

        /// <summary>
        /// Worked cases: \x takes up to two hex digits, so \x41B gives A then B and \x4z gives 0x04
        /// then z; \\ gives one backslash; a trailing backslash stays; an unknown escape keeps its
        /// letter.
        /// </summary>
        [Theory]
        [InlineData("nina", "nina")]
        [InlineData(@"\r", "\r")]
        [InlineData(@"a\nb", "a\nb")]
        [InlineData(@"\x7", "\x07")]
        [InlineData(@"\x41B", "AB")]
        [InlineData(@"\xFF", "\x0F" + "F")]
        [InlineData(@"\x4z", "\x04z")]
        [InlineData(@"\xg", "")]
        [InlineData(@"\x", "")]
        [InlineData(@"a\\b", @"a\b")]
        [InlineData(@"ab\", @"ab\")]
        [InlineData(@"\q", "q")]
        public void SparseStringExpandsOnlyWhatFollowsABackslash(string typed, string sent)
        {
            using (MainWindow window = new MainWindow())
            {
                // SparseString is private, so it is reached by reflection and invoked on the
                // window's Main.
                MethodInfo sparse = typeof(Main).GetMethod("SparseString", BindingFlags.NonPublic | BindingFlags.Instance);
                Assert.Equal(sent, Ui.Call(() => (string)sparse.Invoke(window.Form, new object[] { typed })));
                // Only an \x with no hex digit after it empties the result and logs "invalid
                // inputs".
                Assert.Equal(typed.StartsWith(@"\x") && sent == "", window.Log.Contains("invalid inputs"));
            }
        }

        [Fact]
        public void LoadSerialSettingsFallsBackPerField()
        {
            // Each field falls back on its own: "eight" and empty parity give the defaults 8 and
            // None, while the readable baud, stop bits and flow control are kept.
            DT50WindowsConnector.Properties.Settings settings = DT50WindowsConnector.Properties.Settings.Default;
            settings.LastBaud = "9600";
            settings.LastDataBits = "eight";
            settings.LastStopBits = "Two";
            settings.LastParity = "";
            settings.LastFlowCtl = "XOnXOff";
            using (MainWindow window = new MainWindow())
            {
                Dt50SerialSettings loaded = window.Form.mSerialSettings;
                Assert.Equal("9600 8 Two None XOnXOff", string.Join(" ", loaded.BaudRate, loaded.DataBits, loaded.StopBits, loaded.SerialParity, loaded.FlowControl));
            }
            // Reload replaces the values set in memory above with the stored ones.
            settings.Reload();
        }

        [Fact]
        public void SerialPortSettingAsksForEachEmptyList()
        {
            // Cleared so the dialog runs as with no connected device.
            Main.mDt50 = null;
            SerialPortSetting dialog = Ui.Call(() =>
            {
                SerialPortSetting shown = new SerialPortSetting(new Dt50SerialSettings());
                shown.Show();
                return shown;
            });
            string[] lists = { "SerialPortBaudrate", "SerialPortBits", "SerialPortFlow", "SerialPortParity", "SerialPortStopBits" };
            // Messages follow the order of lists: each emptied list gives its own prompt, and the
            // dialog stays open.
            string[] messages = { "Select a Baud Rate", "Select Data Bits", "Select Flow Control", "Select Parity", "Select Stop Bits" };
            for (int i = 0; i < lists.Length; i++)
            {
                ComboBox list = Ui.Field<ComboBox>(dialog, lists[i]);
                int chosen = Ui.Call(() => list.SelectedIndex);
                Ui.Do(() => list.SelectedIndex = -1);
                Ui.Post(() => Ui.Field<Button>(dialog, "SerialPortOK").PerformClick());
                Assert.Equal(messages[i], Ui.CloseMessageBox());
                Assert.True(Ui.Call(() => dialog.Visible));
                // The choice is restored so the next round finds only one list empty.
                Ui.Do(() => list.SelectedIndex = chosen);
            }
            Ui.Do(() => dialog.Close());
        }

        [Fact]
        public void SerialPortSettingShowsXOnXOffAsEnabledAndNoOtherHandshake()
        {
            Dt50SerialSettings settings = new Dt50SerialSettings();
            settings.FlowControl = Handshake.XOnXOff;
            SerialPortSetting dialog = Ui.Call(() => new SerialPortSetting(settings));
            // XOnXOff shows as Enabled; a handshake with no item, such as RequestToSend, leaves
            // the selection at -1.
            Assert.Equal("Enabled", Ui.Call(() => dialog.SerialPortFlow.Text));
            settings.FlowControl = Handshake.RequestToSend;
            Ui.Do(() => dialog.SerialParameters = settings);
            Assert.Equal(-1, Ui.Call(() => dialog.SerialPortFlow.SelectedIndex));
            Ui.Do(() => dialog.Dispose());
        }
    }
}
