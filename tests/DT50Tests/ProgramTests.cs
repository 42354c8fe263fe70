using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using DT50WindowsConnector;
using FenreTra;
using Xunit;

namespace DT50Tests
{
    /// <summary>The program's jobs, done from its Main window as a user does them.</summary>
    public class ProgramTests
    {
        [Fact]
        public void StartListsThePortsWithNoTerminatorAndTheSavedSettings()
        {
            DT50WindowsConnector.Properties.Settings.Default.LastBaud = "19200";
            using (MainWindow window = new MainWindow())
            {
                string[] listed = Ui.Call(() => window.Get<ComboBox>("cbComPort").Items.Cast<string>().ToArray());
                Assert.Equal(SerialPort.GetPortNames(), listed);
                Assert.Equal("None", window.Text("cbTerminChar"));
                Assert.Equal(19200, window.Form.mSerialSettings.BaudRate);
            }
        }

        [Theory]
        [InlineData("NINA-B3", "Found DT50-M")]
        public void ConnectFindsEachModelAndConnects(string model, string found)
        {
            using (StandIn module = new StandIn(model))
            using (MainWindow window = new MainWindow())
            {
                window.Connect(module.Port);
                Assert.Contains(found, window.Log);
                Assert.Contains("ConnectionState : Connecting...", window.Log);
            }
        }
    }
}
