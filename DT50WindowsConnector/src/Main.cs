/*
 * Runs a Windows Forms console for a DT50 serial device: pick a COM port, find the device on it,
 * connect, switch between command (AT) and data mode, send typed text, and read or write two input
 * and two output pins. Main_Load fills the port list and loads the stored serial settings. Connect
 * starts an asynchronous search whose result reaches OnFoundDT50, which stores the device in the
 * static mDt50 and hands it to ConnectToDT50 to subscribe and connect. Device events then drive
 * the window: state and mode changes set the buttons through UpdateInterfaceMode, messages are
 * logged by writeOutput, and accepted AT answers reach CommandDcode.
 */
namespace DT50WindowsConnector
{
    using FenreTra;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO.Ports;
    using System.Linq;
    using System.Management;
    using System.Threading;
    using System.Windows.Forms;

    /// <summary>
    /// The main window. The device, the finder and the port-settings dialog are held in static
    /// fields, so every handler reaches the same objects as Main.mDt50, Main.mDt50Finder and
    /// serialPortPara.
    /// </summary>
    public class Main : Form
    {
        #region mainGlobalVariables

        /// <summary>
        /// This array holds the same port names as cbComPort, in the same order.
        /// </summary>
        protected string[] mAvailablePorts = new string[0];
        /// <summary>
        /// Created on the first Connect click and reused for every later search. Its completion
        /// event is subscribed once per click and removed again at the end of OnFoundDT50.
        /// </summary>
        public static DT50Device.DT50Finder mDt50Finder;
        /// <summary>
        /// Null until a search succeeds. After that, OnFoundDT50 and ConnectToDT50 set it. The I/O
        /// handlers read it without a null check and are reachable only while gbIoContainer is
        /// enabled, which UpdateInterfaceMode does only in AT mode.
        /// </summary>
        public static FenreTra.DT50Device mDt50;

        // Added For Advanced Setting
        protected ModuleSetting Setting;
        /// <summary>
        /// The serial-port settings dialog, created the first time its menu item is clicked and
        /// then reused. Each time it opens, it is loaded with mSerialSettings.
        /// </summary>
        public static SerialPortSetting serialPortPara;
        /// <summary>
        /// Loaded once in Main_Load and replaced each time the Serial Port Settings dialog closes.
        /// It is passed to the finder on every Connect click, so a change applies from the next
        /// search on.
        /// </summary>
        public Dt50SerialSettings mSerialSettings;
        #endregion mainGlobalVariables

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox gbSerialContainer;
        private System.Windows.Forms.Button bATMode;
        private System.Windows.Forms.Button bClosePort;
        private System.Windows.Forms.RichTextBox tbOutput;
        private System.Windows.Forms.Button bSendSerial;
        private System.Windows.Forms.TextBox tbSendSerial;
        private System.ComponentModel.BackgroundWorker bwLoadPorts;
        private BackgroundWorker bwModeSwitch;
        private System.ComponentModel.BackgroundWorker bwSendSerial;
        private System.ComponentModel.BackgroundWorker bwDatamodeReader;
        private System.ComponentModel.BackgroundWorker bwAtModeReader;
        private System.ComponentModel.BackgroundWorker bwSendAt;
        private System.Windows.Forms.Timer tReadInputs;
        private System.Windows.Forms.GroupBox gbSelectDevice;
        private System.Windows.Forms.Button bConnect;
        private ComboBox cbComPort;
        private Label lComPort;
        private Label lComPortWriteError;
        private BackgroundWorker bwSerialConnect;
        private ToolStripMenuItem serialBlueToothSettingsToolStripMenuItem;
        private ToolStripMenuItem aboutToolStripMenuItem1;
        private ToolStripMenuItem aboutToolStripMenuItem;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem closeToolStripMenuItem;
        private ToolStripMenuItem closeDT50BluetoothToolStripMenuItem;
        private System.Windows.Forms.GroupBox gbIoContainer;
        private System.IO.Ports.SerialPort serialPort1;
        /// <summary>
        /// Holds the items "None", "CR" and "CR+LF". bSendSerial_Click compares the box's Text with
        /// these exact strings to pick the terminator.
        /// </summary>
        private ComboBox cbTerminChar;
        private System.Windows.Forms.ToolStripMenuItem serialPortSettingsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem dT50QuickStartGuideDT50BToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem dT50QuickStartGuideDT50MToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem dT50ATCommandGuideDT50BToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem dT50ATCommandGuideDT50MToolStripMenuItem;
        private System.Windows.Forms.Button tbGPIORead2;
        private System.Windows.Forms.Button tbGPIORead1;
        private System.Windows.Forms.Button tbConfigIO;
        private System.Windows.Forms.Button tbGPIOWrite1;
        private System.Windows.Forms.Button tbGPIOWrite2;
        /// <summary>
        /// The four I/O combo boxes each list "OFF" then "ON", so a SelectedIndex of 0 or 1 equals
        /// the pin level. The write handlers send the index as the level, and CommandDcode sets the
        /// index from the level it reads.
        /// </summary>
        private ComboBox tbInputIO1;
        private ComboBox tbOutputIO2;
        private ComboBox tbOutputIO1;
        private ComboBox tbInputIO2;
        private Button bClearOutput;
        private Button bRefreshCom;
        private ToolStripMenuItem advancedToolStripMenuItem;
        private GroupBox groupBox1;
        private Button bDataMode;

        /// <summary>
        /// Gets one entry on every Send click, before escape expansion. It is the custom suggestion
        /// source of tbSendSerial, and nothing in this class clears it.
        /// </summary>
        private AutoCompleteStringCollection autoComplete = new AutoCompleteStringCollection();

        /// <summary>
        /// Only builds the controls. The port list and stored settings are loaded later, in
        /// Main_Load, when the form's Load event fires.
        /// </summary>
        public Main()
        {
            this.InitializeComponent();
        }

        private void Main_Load(object sender, EventArgs e)
        {
            // "None" is selected at start, so sends add no terminator until the user picks one.
            cbTerminChar.Text = "None";
            // Fills the port combo without selecting anything, so Connect does nothing until the
            // user picks a port.
            this.refreshComPorts();
            // Suggestions come from autoComplete, which starts empty and grows as texts are sent.
            this.tbSendSerial.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            this.tbSendSerial.AutoCompleteSource = AutoCompleteSource.CustomSource;
            this.tbSendSerial.AutoCompleteCustomSource = autoComplete;
            // The stored serial settings are loaded once here. They are used by every Connect and
            // are edited through the Serial Port Settings dialog.
            mSerialSettings = LoadSerialSettings();
        }

        /// <summary>
        /// Asks the device to switch to command mode. The button state follows later through
        /// DT50_ModeChanged.
        /// </summary>
        private void bATMode_Click(object sender, EventArgs e)
        {
            if (mDt50 != null && mDt50.IsConnected == true)
            {
                // A true return is logged only as a request. The actual switch is reported later
                // by DT50_ModeChanged, which logs "Device Entered AT Mode" and updates the
                // buttons.
                if (mDt50.EnterATModeAsync() == true)
                {
                    writeOutput("UI Event", "Entering AT Mode");
                }
                else
                {
                    writeOutput("UI Event", "Failed to enter AT Mode");
                }
            }
            else
            {
                // Shown when no search has succeeded yet, so mDt50 is null, or when the found
                // device is not connected.
                MessageBox.Show("Device Not Connected");
            }
        }

        /// <summary>
        /// Reachable only when bDataMode is enabled, which UpdateInterfaceMode does only in AT
        /// mode. Success is logged at once as "Entered", while the buttons still change only when
        /// DT50_ModeChanged fires.
        /// </summary>
        private void bDataMode_Click(object sender, EventArgs e)
        {
            if (mDt50 != null && mDt50.IsConnected == true)
            {
                if (mDt50.EnterDataModeAsync() == true)
                {
                    writeOutput("UI Event", "Entered Data Mode");
                }
                else
                {
                    writeOutput("UI Event", "Failed to enter Data Mode");
                }
            }
            else
            {
                MessageBox.Show("Device Not Connected");
            }
        }

        /// <summary>
        /// Nothing happens until a port is selected. Connect stays disabled until the search
        /// callback or a Disconnected state enables it again.
        /// </summary>
        private void bConnect_Click(object sender, EventArgs e)
        {
            // -1 means no list item is chosen, for example right after refreshComPorts cleared the
            // selection. Only a real list index may be used, because it indexes mAvailablePorts.
            if (this.cbComPort.SelectedIndex >= 0)
            {
                // Disabled before the search starts, so a second click cannot start a second
                // search while this one runs.
                this.bConnect.Enabled = false;
                // Each click builds a new SerialPort for the selected name. The finder searches on
                // it using the stored serial settings.
                SerialPort targetPort = new System.IO.Ports.SerialPort(this.mAvailablePorts[this.cbComPort.SelectedIndex]);
                // The finder is made once and then reused by every later click.
                if (Main.mDt50Finder == null)
                {
                    Main.mDt50Finder = new FenreTra.DT50Device.DT50Finder();
                }
                // Each click adds the handler again. The matching removal is the last step of
                // OnFoundDT50, so only one subscription is live per search.
                Main.mDt50Finder.DT50SearchComplete += new DT50Device.DT50Finder.OnDT50SearchComplete(this.OnFoundDT50);
                // The search runs in the background and this handler returns at once. The result,
                // success or failure, arrives in OnFoundDT50.
                Main.mDt50Finder.FindDt50Async_SerialPort(targetPort, mSerialSettings, false);
            }
        }

        /// <summary>
        /// Does nothing when no device was ever found. The button states are reset by
        /// DT50_ConnectionStateChanged when it reports Disconnected, not here.
        /// </summary>
        private void bClosePort_Click(object sender, EventArgs e)
        {
            if (Main.mDt50 != null)
            {
                if (Main.mDt50.IsConnected == false)
                {
                    MessageBox.Show("Device is not connected");
                    return;
                }
                Main.mDt50.Disconnect();
            }
        }

        /// <summary>
        /// Builds the outgoing text in this order: the typed text is saved to auto-complete raw,
        /// escapes are expanded, and then the chosen terminator is appended. The terminator is
        /// never itself escape-processed.
        /// </summary>
        private void bSendSerial_Click(object sender, EventArgs e)
        {

            autoComplete.Add(this.tbSendSerial.Text);
            // Example: typed "AT\x0D" with terminator CR becomes "AT" CR from SparseString, then
            // "AT" CR CR after the terminator. In AT mode no further CR is added, because the text
            // already ends in CR.
            string toWrite = SparseString(this.tbSendSerial.Text);
            // The terminator is matched on the exact combo text. "None", or any other text, adds
            // nothing.
            if(cbTerminChar.Text == "CR+LF")
            {
                toWrite += "\r\n";
            }
            if(cbTerminChar.Text == "CR")
            {
                toWrite += "\r";
            }
            // The branch follows the device's own mode, not the button states. Any mode other than
            // AtMode takes the data branch below. In an unknown mode the Send button is already
            // disabled by UpdateInterfaceMode.
            if(Main.mDt50.CurrentDeviceMode.Equals(DT50Device.DT50DeviceMode.AtMode))
            {
                if (Main.mDt50 != null && Main.mDt50.IsConnected == true)
                {
                    // In AT mode a trailing CR is always ensured, even when the terminator is
                    // "None", since AT commands are sent CR-terminated.
                    if (toWrite.EndsWith("\r") == false)
                    {
                        // Example: "ATI" with terminator None is sent as "ATI" CR. With "CR+LF" it
                        // becomes "ATI" CR LF CR, because the text ended in LF rather than CR.
                        toWrite = toWrite + "\r";
                    }
                    if (Main.mDt50.SendAtCommandAsync(toWrite) == true)
                    {
                        // The text is logged through writeOutput, so any control character other
                        // than CR, LF and tab appears as a hex code such as "<7>".
                        writeOutput("UI Event", "Sending AT Command: "+toWrite);
                    }
                    else
                    {
                        writeOutput("UI Event", "Failed to send AT command");
                    }
                }
                else
                {
                    MessageBox.Show("You must be connected to send AT commands");
                }
            }
            else
            {
                if (Main.mDt50 != null && Main.mDt50.IsConnected == true)
                {
                    // In data mode the text is sent exactly as built, with no CR added.
                    if (Main.mDt50.SendSerialDataAsync(toWrite) == true)
                    {
                        // "SND <<<" marks outgoing data in the log, matching the "RCV >>>" tag
                        // that DT50_ReceivedData uses for incoming data.
                        writeOutput("SND <<< ", toWrite);
                    }
                    else
                    {
                        writeOutput("UI Event", "Failed to send Serial Data");
                    }
                }
                else
                {
                    MessageBox.Show("You must be connected to send AT data");
                }
            }
        }

        private void bSaveString_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Opens a new ModuleSetting window on each click and stores it in Setting. CommandDcode
        /// writes the device's reported module settings into whichever instance Setting holds at
        /// that moment. The menu item is enabled only in AT mode.
        /// </summary>
        private void serialCommSettingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Setting = new ModuleSetting();
            // Show is modeless, so AT answers can fill the window while it stays open.
            Setting.Show();
        }

        /// <summary>
        /// The settings dialog is kept in a static field and reused. Each time it opens it is
        /// loaded with the current settings.
        /// </summary>
        private void serialPortSettingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (serialPortPara == null)
            {
                serialPortPara = new SerialPortSetting(mSerialSettings);
            }
            else
            {
                serialPortPara.SerialParameters = mSerialSettings;
            }

            // ShowDialog blocks this handler until the dialog is closed.
            serialPortPara.ShowDialog();
            // The dialog result is not checked. Whatever SerialParameters holds when the dialog
            // closes is kept and saved.
            mSerialSettings = serialPortPara.SerialParameters;

            // Settings are written to user settings on every close, even when nothing was changed.
            SaveSerialSettings(mSerialSettings);
        }

        /// <summary>
        /// Each Help document item opens a PDF by a path relative to the process's current
        /// directory, using the program Windows associates with the file. Any failure, such as a
        /// missing file, is shown in a message box instead of being thrown.
        /// </summary>
        private void dT50QuickStartGuideDT50BToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("Documents\\QuickStartGuide_DT50.pdf");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void dT50QuickStartGuideDT50MToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("Documents\\QuickStartGuide_DT50M.pdf");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void dT50ATCommandGuideDT50BToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("Documents\\DT50_AT_Command_Reference_Guide.pdf");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void dT50ATCommandGuideDT50MToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("Documents\\DT50M_AT_Command_Reference_Guide.pdf");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Sets both input pins and both output pins to their roles, then reads all four. The read
        /// answers arrive through DT50_ReceivedAtResponse and fill the I/O combo boxes. Pin numbers
        /// come from the device object, index 0 for I/O 1 and index 1 for I/O 2.
        /// </summary>
        private void tbConfigIO_Click(object sender, EventArgs e)
        {
            // Both arrays must hold at least two entries, since indexes 0 and 1 are read below.
            int[] inputpin = mDt50.getInputPinNumbers();
            int[] outputpin = mDt50.getOutputPinNumbers();
            // Only DT50-B and DT50-M have a branch. Any other class sends nothing.
            if (mDt50.DeviceClass.Equals(DT50Device.DT50DeviceClass.DT50B))
            {
                // DT50-B: inputs are configured with mode 2 and outputs with mode 0 before any
                // reads are sent.
                mDt50.SendAtCommandAsync("AT*AMCIO=" + (Convert.ToString(inputpin[0])) + ",2\r");
                mDt50.SendAtCommandAsync("AT*AMCIO=" + (Convert.ToString(inputpin[1])) + ",2\r");
                mDt50.SendAtCommandAsync("AT*AMCIO=" + (Convert.ToString(outputpin[0])) + ",0\r");
                mDt50.SendAtCommandAsync("AT*AMCIO=" + (Convert.ToString(outputpin[1])) + ",0\r");
                // Read answers come back through DT50_ReceivedAtResponse. CommandDcode finds the
                // pin by looking for its number in this command text, so each command carries
                // exactly one pin number.
                mDt50.SendAtCommandAsync("AT*AMRIO=" + (Convert.ToString(inputpin[0])) + "\r");
                mDt50.SendAtCommandAsync("AT*AMRIO=" + (Convert.ToString(inputpin[1])) + "\r");
                mDt50.SendAtCommandAsync("AT*AMRIO=" + (Convert.ToString(outputpin[0])) + "\r");
                mDt50.SendAtCommandAsync("AT*AMRIO=" + (Convert.ToString(outputpin[1])) + "\r");
            }
            else if (mDt50.DeviceClass.Equals(DT50Device.DT50DeviceClass.DT50M))
            {
                // DT50-M: each pin is first set to 255 and then to its working mode, 1 for inputs
                // and 0 for outputs. The working mode must come after the 255 step.
                mDt50.SendAtCommandAsync("AT+UGPIOC=" + (Convert.ToString(inputpin[0])) + ",255\r");
                mDt50.SendAtCommandAsync("AT+UGPIOC=" + (Convert.ToString(inputpin[1])) + ",255\r");
                mDt50.SendAtCommandAsync("AT+UGPIOC=" + (Convert.ToString(outputpin[0])) + ",255\r");
                mDt50.SendAtCommandAsync("AT+UGPIOC=" + (Convert.ToString(outputpin[1])) + ",255\r");
                mDt50.SendAtCommandAsync("AT+UGPIOC=" + (Convert.ToString(inputpin[0])) + ",1\r");
                mDt50.SendAtCommandAsync("AT+UGPIOC=" + (Convert.ToString(inputpin[1])) + ",1\r");
                mDt50.SendAtCommandAsync("AT+UGPIOC=" + (Convert.ToString(outputpin[0])) + ",0\r");
                mDt50.SendAtCommandAsync("AT+UGPIOC=" + (Convert.ToString(outputpin[1])) + ",0\r");
                // AT&W is sent after the pin setup and before the reads.
                mDt50.SendAtCommandAsync("AT&W\r");
                // Answers to these reads carry "pin,level" and are handled by the UGPIOR branch of
                // CommandDcode.
                mDt50.SendAtCommandAsync("AT+UGPIOR=" + (Convert.ToString(inputpin[0])) + "\r");
                mDt50.SendAtCommandAsync("AT+UGPIOR=" + (Convert.ToString(inputpin[1])) + "\r");
                mDt50.SendAtCommandAsync("AT+UGPIOR=" + (Convert.ToString(outputpin[0])) + "\r");
                mDt50.SendAtCommandAsync("AT+UGPIOR=" + (Convert.ToString(outputpin[1])) + "\r");
            }
        }

        /// <summary>
        /// Requests the level of input pin 1. The combo box is filled later, when the response
        /// arrives.
        /// </summary>
        private void tbGPIORead1_Click(object sender, EventArgs e)
        {
            // Only index 0 of the input pins is used here. tbGPIORead2_Click does the same with
            // index 1.
            int[] inputpin = mDt50.getInputPinNumbers();
            if (mDt50.DeviceClass.Equals(DT50Device.DT50DeviceClass.DT50B))
            {
                mDt50.SendAtCommandAsync("AT*AMRIO=" + (Convert.ToString(inputpin[0])) + "\r");
            }
            else if (mDt50.DeviceClass.Equals(DT50Device.DT50DeviceClass.DT50M))
            {
                // DT50-M uses the UGPIOR read command. Its answer names the pin, so CommandDcode
                // matches on the reply rather than on this command text.
                mDt50.SendAtCommandAsync("AT+UGPIOR=" + (Convert.ToString(inputpin[0])) + "\r");
            }
        }

        /// <summary>
        /// Same as tbGPIORead1_Click but for input pin index 1, which fills tbInputIO2 when the
        /// answer arrives.
        /// </summary>
        private void tbGPIORead2_Click(object sender, EventArgs e)
        {
            int[] inputpin = mDt50.getInputPinNumbers();
            if (mDt50.DeviceClass.Equals(DT50Device.DT50DeviceClass.DT50B))
            {
                mDt50.SendAtCommandAsync("AT*AMRIO=" + (Convert.ToString(inputpin[1])) + "\r");
            }
            else if (mDt50.DeviceClass.Equals(DT50Device.DT50DeviceClass.DT50M))
            {
                mDt50.SendAtCommandAsync("AT+UGPIOR=" + (Convert.ToString(inputpin[1])) + "\r");
            }
        }

        /// <summary>
        /// Writes the OFF/ON choice of output pin 1. The selected index is sent as the level, so
        /// OFF sends 0 and ON sends 1.
        /// </summary>
        private void tbGPIOWrite1_Click(object sender, EventArgs e)
        {
            int[] outputpin = mDt50.getOutputPinNumbers();
            // -1 means neither OFF nor ON is chosen. Nothing is sent, not even AT&W.
            if (tbOutputIO1.SelectedIndex == -1)
            {
                writeOutput("UI Error", "Please enter proper value ON or OFF");
                return;
            }
            if (mDt50.DeviceClass.Equals(DT50Device.DT50DeviceClass.DT50B))
            {
                // Example: if output pin index 0 is pin 5 and ON is selected, the DT50-B command
                // is "AT*AMWIO=5,1" followed by CR.
                mDt50.SendAtCommandAsync("AT*AMWIO=" + (Convert.ToString(outputpin[0])) + "," + Convert.ToString(tbOutputIO1.SelectedIndex) + "\r");
            }
            else if (mDt50.DeviceClass.Equals(DT50Device.DT50DeviceClass.DT50M))
            {
                // Same example on DT50-M: "AT+UGPIOW=5,1" followed by CR. OFF sends ",0".
                mDt50.SendAtCommandAsync("AT+UGPIOW=" + (Convert.ToString(outputpin[0])) + "," + Convert.ToString(tbOutputIO1.SelectedIndex) + "\r");
            }
            // AT&W is sent after the write for both device classes.
            mDt50.SendAtCommandAsync("AT&W\r");
        }

        /// <summary>
        /// Same as tbGPIOWrite1_Click but for output pin index 1, with the level taken from
        /// tbOutputIO2.
        /// </summary>
        private void tbGPIOWrite2_Click(object sender, EventArgs e)
        {
            int[] outputpin = mDt50.getOutputPinNumbers();
            if (tbOutputIO2.SelectedIndex == -1)
            {
                writeOutput("UI Error", "Please enter proper value ON or OFF");
                return;
            }
            if (mDt50.DeviceClass.Equals(DT50Device.DT50DeviceClass.DT50B))
            {
                mDt50.SendAtCommandAsync("AT*AMWIO=" + (Convert.ToString(outputpin[1])) + "," + Convert.ToString(tbOutputIO2.SelectedIndex) + "\r");
            }
            else if (mDt50.DeviceClass.Equals(DT50Device.DT50DeviceClass.DT50M))
            {
                mDt50.SendAtCommandAsync("AT+UGPIOW=" + (Convert.ToString(outputpin[1])) + "," + Convert.ToString(tbOutputIO2.SelectedIndex) + "\r");
            }
            // AT&W is sent after the class check, so it is sent even when neither device branch
            // matched.
            mDt50.SendAtCommandAsync("AT&W\r");
        }

        private void closeDT50BluetoothToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Closes this window without calling Disconnect on the device first.
            this.Close();
        }

        private void aboutToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            About ab = new About();
            // Modal: the main window waits until About closes.
            ab.ShowDialog();
        }

        private void bClearOutput_Click(object sender, EventArgs e)
        {
            // Clears only the log view. Connection and device state are not touched.
            tbOutput.Clear();
        }

        private void bRefreshCom_Click(object sender, EventArgs e)
        {
            // Refreshing also clears the current port selection, so the user must pick again
            // before Connect.
            refreshComPorts();
        }

        /// <summary>
        /// Rebuilds the port list. Combo item i and mAvailablePorts[i] must name the same port,
        /// because bConnect_Click indexes mAvailablePorts with the combo's SelectedIndex. Any code
        /// that replaces mAvailablePorts must refill the combo.
        /// </summary>
        protected void refreshComPorts()
        {
            // The items and the selection are cleared before the array is replaced, so no stale
            // index can point into the new array.
            this.cbComPort.Items.Clear();
            this.cbComPort.SelectedIndex = -1;
            // If no ports exist this is an empty array, and the combo is left empty.
            this.mAvailablePorts = System.IO.Ports.SerialPort.GetPortNames();
            if ((mAvailablePorts != null) && (mAvailablePorts.Length != 0))
            {
                // The names are added in the same order as the array, which keeps combo index i
                // and mAvailablePorts[i] in step.
                this.cbComPort.Items.AddRange(mAvailablePorts);
            }
        }

        /// <summary>
        /// Returns the names of serial ports whose Plug and Play device name, read from WMI
        /// Win32_PnPEntity, contains "COM" and the port name. It also replaces mAvailablePorts
        /// without touching the combo box.
        /// </summary>
        public string[] GetFullComputerDevices()
        {
            // Both the filter list and mAvailablePorts now hold the current port names.
            mAvailablePorts = System.IO.Ports.SerialPort.GetPortNames();
            string[] filterList = mAvailablePorts;

            // Create empty arrays the size of available COM ports
            string[] foundDeviceNames = new string[filterList.Length];

            // Enumerates every Plug and Play entity known to WMI on this machine.
            ManagementClass myDevices = new ManagementClass("Win32_PnPEntity");
            ManagementObjectCollection devices = myDevices.GetInstances();

            List<string> foundDevices = new List<string>();

            int found = 0;

            // Example: an entity named "Serial Port (COM5)" contains "COM" and "COM5", so "COM5"
            // is added once. A port named by two entities appears twice in the result.
            foreach (ManagementObject dev in devices)
            {
                // Entities with no Name are skipped. Each matching entity adds at most one port
                // because of the break.
                if (dev.GetPropertyValue("Name") != null && dev.GetPropertyValue("Name").ToString().Contains("COM"))
                {
                    string devName = dev.GetPropertyValue("Name").ToString();
                    foreach (string w in filterList)
                    {
                        if (devName.Contains(w) == true)
                        {
                            found++;
                            foundDevices.Add(w);
                            break;
                        }
                    }
                }
                // Each WMI object is disposed inside the loop, and the collection and class after
                // it.
                dev.Dispose();
            }
            devices.Dispose();
            myDevices.Dispose();
            // The result holds only the matches. It is empty when no entity matches or no ports
            // exist.
            foundDeviceNames = new string[found];
            for (ushort i = 0; i < found; i++)
            {
                // The result keeps the order in which WMI returned the matching entities.
                foundDeviceNames[i] = foundDevices.ElementAt(i);
            }

            return foundDeviceNames;
        }

        /// <summary>
        /// Callback from the finder started in bConnect_Click. On success the device becomes the
        /// shared mDt50 and a connection is started if the class is DT50-B or DT50-M.
        /// </summary>
        protected void OnFoundDT50(DT50Device.DT50Finder sender, Boolean isSuccess, DT50Device deviceHandle, String errorMessage)
        {
            // A failed search, or a success with no handle, goes to the else branch and only logs
            // the finder's message.
            if (isSuccess == true && deviceHandle != null)
            {
                // mDt50 is set before the class check, so an unknown device also becomes the
                // current device even though no connection is started.
                Main.mDt50 = deviceHandle;
                if (Main.mDt50.DeviceClass.Equals(DT50Device.DT50DeviceClass.DT50B))
                {
                    this.writeOutput("Discovery", "Found DT50-B");
                    // ConnectToDT50 stores the same handle in mDt50 again and then attaches the
                    // event handlers.
                    this.ConnectToDT50(deviceHandle);
                }
                else if (Main.mDt50.DeviceClass.Equals(DT50Device.DT50DeviceClass.DT50M))
                {
                    this.writeOutput("Discover", "Found DT50-M");
                    this.ConnectToDT50(deviceHandle);

                }
                else
                {
                    this.writeOutput("Discovery", "Found Unknown DT50");
                    this.bConnect.Enabled = true;
                }
            }
            else
            {
                this.writeOutput("Discovery", "Failed to find DT50: " + errorMessage);
                // Connect is re-enabled here after a failed search or an unknown device. After a
                // connection starts, the connection-state events drive the buttons.
                this.bConnect.Enabled = true;
            }
            // The handler is removed after every search. Because bConnect_Click subscribes again
            // on each click, this keeps one search result from being handled more than once.
            Main.mDt50Finder.DT50SearchComplete -= new DT50Device.DT50Finder.OnDT50SearchComplete(this.OnFoundDT50);
        }

        /// <summary>
        /// Appends one timestamped line to the log. The line is formatted as
        /// "HH:mm:ss.fff:&lt;tab&gt;tag : text". A CR is added when the text lacks one, so every
        /// entry ends in CR and then LF.
        /// </summary>
        protected void writeOutput(string tag, string toWrite)
        {
            String writeString = "";
            // Example: tag "RCV >>>" with text "OK" CR LF becomes "OK" CR LF CR, since the text
            // ended in LF. The logged line is "12:00:00.000:" tab "RCV >>> : OK" CR LF CR LF.
            if (toWrite.EndsWith("\r") == false)
            {
                toWrite = toWrite + "\r";
            }
            // The line is built one character at a time, so the output keeps the input order with
            // escapes inserted.
            foreach (char c in toWrite)
            {
                // Control characters below 32 other than CR, LF and tab are shown as their hex
                // code in angle brackets, so ESC appears as "<1b>". This keeps unprintable bytes
                // visible in the log.
                if ((Convert.ToInt32(c) < 32 && (c != '\r') && (c != '\n') && Convert.ToInt32(c) != '\t'))
                {
                    writeString += string.Format("<{0:x}>", Convert.ToInt32(c));
                }
                else if (Convert.ToInt32(c) == 127) //DEL 
                {
                    writeString += string.Format("<{0:x}>", Convert.ToInt32(c));
                }
                else
                {
                    writeString += c.ToString();
                }
            }

            // HH gives local time on a 24-hour clock. The final LF follows the CR guaranteed
            // above.
            String logLine = System.DateTime.Now.ToString("HH:mm:ss.fff") + ":" + "\t" + tag + " : " + writeString + "\n";

            // tbOutput is read-only, so apart from Clear this is the only way text enters the log.
            this.tbOutput.AppendText(logLine);
        }

        /// <summary>
        /// Refuses a device that is already connected. Otherwise it subscribes to all device events
        /// and then starts connecting.
        /// </summary>
        protected void ConnectToDT50(DT50Device toConnect)
        {
            // mDt50 is replaced before the check, so a refused, already connected device still
            // becomes the current device.
            Main.mDt50 = toConnect;
            if (Main.mDt50 != null)
            {
                if (Main.mDt50.IsConnected)
                {
                    MessageBox.Show("Already connected, disconnect first");
                    return;
                }
                // The handlers are attached before ConnectAsync so that the Connecting and
                // Connected state changes reach the UI.
                mDt50.OnAtCommandReceiveComplete += DT50_ReceivedAtResponse;
                // The handlers are added each time this method runs for a device. No shown code
                // removes them.
                mDt50.OnConnectionStateChanged += DT50_ConnectionStateChanged;
                mDt50.OnErrorMessage += DT50_ErrorMessage;
                mDt50.OnModeChanged += DT50_ModeChanged;
                mDt50.OnReceivedData += DT50_ReceivedData;
                mDt50.OnUnsolicitedAtEvent += DT50_ReceivedAtEvent;
                // Returns without waiting. Progress arrives as Connecting and then Connected
                // through DT50_ConnectionStateChanged.
                Main.mDt50.ConnectAsync();

            }
            else
            {
                MessageBox.Show("Invalid DT50Device");
            }
        }

        /// <summary>
        /// Only AT mode enables the Digital I/O group and the module settings menu, since both send
        /// AT commands. In an unknown mode sending is disabled, and only the Command button is left
        /// enabled to recover.
        /// </summary>
        protected void UpdateInterfaceMode(DT50Device.DT50DeviceMode mode)
        {
            // Command and Data buttons are mutually exclusive: the one for the current mode is
            // disabled and the other enabled.
            if (mode.Equals(DT50Device.DT50DeviceMode.AtMode))
            {
                bATMode.Enabled = false;
                bDataMode.Enabled = true;
                bSendSerial.Enabled = true;
                gbIoContainer.Enabled = true;
                serialBlueToothSettingsToolStripMenuItem.Enabled = true;
            }
            else if (mode.Equals(DT50Device.DT50DeviceMode.DataMode))
            {
                // In data mode sending stays on, but the I/O group and module settings are locked,
                // because they only send AT commands.
                bATMode.Enabled = true;
                bDataMode.Enabled = false;
                bSendSerial.Enabled = true;
                gbIoContainer.Enabled = false;
                serialBlueToothSettingsToolStripMenuItem.Enabled = false;
            }
            else
            {
                // The unknown branch blocks every sending path while leaving Command enabled, so
                // the user can force a known mode.
                this.writeOutput("UI Error", "Unable to determine device mode! Send functions disabled. Try switching modes to fix.");
                bATMode.Enabled = true;
                bDataMode.Enabled = false;
                bSendSerial.Enabled = false;
                gbIoContainer.Enabled = false;
                serialBlueToothSettingsToolStripMenuItem.Enabled = false;
            }
        }

        /// <summary>
        /// Expands backslash escapes typed in the send box. The text is split on '\' and only the
        /// first character of each piece after a backslash is read as the escape letter; the rest
        /// of the piece is copied unchanged. Example: "ATI\r" gives "ATI" followed by CR.
        /// </summary>
        protected string SparseString(string data)
        {
            // The text before the first backslash is sent as typed. Every later piece goes through
            // the escape switch, so its leading r, n or x is taken as an escape letter.
            string[] sp = data.Split('\\');
            // Example: "AT\r\n" splits into "AT", "r" and "n", giving "AT" CR LF. Text with no
            // backslash is one piece and is returned unchanged.
            string sendback = sp[0];
            // Each later piece began right after a backslash, so its first character is the escape
            // letter.
            foreach (string d in sp.Skip(1))
            {
                int k = 0;
                if (d.Length > 0)
                {
                    char a = d.ElementAt(k);
                    switch (a)
                    {
                        // "\rXYZ" gives CR followed by "XYZ". Only the first character is
                        // replaced.
                        case 'r':   //CR
                            // Substring(1, Length - 1) is everything after the escape letter, and
                            // it is copied as typed.
                            sendback += '\r' + d.Substring(1, d.Length - 1);
                            break;
                        case 'n':   //NL
                            // Same as CR: "\nOK" gives LF followed by "OK".
                            sendback += '\n' + d.Substring(1, d.Length - 1);
                            break;
                        // \x takes one or two hex digits. "AT\x0D" gives "AT" followed by CR (0x0D
                        // = 13). "ab\x7" gives "ab" followed by char 7.
                        case 'x':   //Hex
                            // A bare "\x" with no digit is logged as invalid and adds nothing to
                            // the output.
                            if (d.Length < 2)
                            {
                                writeOutput("DT50 Mode", "invalid inputs");
                            }
                            else if (d.Length < 3)
                            {
                                // A single-digit form such as "\xA" yields char 10 when the digit
                                // is 0-9 or A-F in either case.
                                if (((d.ElementAt(1) >= '0') && (d.ElementAt(1) <= '9') || (d.ElementAt(1) == 'A' || d.ElementAt(1) == 'a' || d.ElementAt(1) == 'B' || d.ElementAt(1) == 'b' || d.ElementAt(1) == 'C' || d.ElementAt(1) == 'c' || d.ElementAt(1) == 'D' || d.ElementAt(1) == 'd' || d.ElementAt(1) == 'E' || d.ElementAt(1) == 'e' || d.ElementAt(1) == 'F' || d.ElementAt(1) == 'f')))
                                {
                                    // Example: "\x7" gives Convert.ToInt32("7", 16) = 7, appended
                                    // as char 7.
                                    int val = Convert.ToInt32(d.Substring(1, 1), 16);
                                    sendback += (char)val;
                                }
                                else
                                {
                                    // Example: "\xg" logs an error and adds nothing, since the
                                    // piece has no text after the bad digit.
                                    writeOutput("DT50 Mode", "invalid inputs");
                                }
                            }
                            else
                            {
                                // Two or more characters follow the x. The first digit gives val,
                                // and the second digit decides whether it is a two-digit code.
                                int val = 0;
                                // res holds the two-digit value val * 16 + second digit once both
                                // digits are checked.
                                int res = 0;
                                if (((d.ElementAt(1) >= '0') && (d.ElementAt(1) <= '9') || (d.ElementAt(1) == 'A' || d.ElementAt(1) == 'a' || d.ElementAt(1) == 'B' || d.ElementAt(1) == 'b' || d.ElementAt(1) == 'C' || d.ElementAt(1) == 'c' || d.ElementAt(1) == 'D' || d.ElementAt(1) == 'd' || d.ElementAt(1) == 'E' || d.ElementAt(1) == 'e' || d.ElementAt(1) == 'F' || d.ElementAt(1) == 'f')))
                                {
                                    val = Convert.ToInt32(d.Substring(1, 1), 16);
                                }
                                else
                                {
                                    // Processing goes on after this message with val still 0.
                                    // "\xz1" therefore yields char 1 followed by nothing.
                                    writeOutput("DT50 Mode", "invalid inputs");
                                }
                                if (((d.ElementAt(2) >= '0') && (d.ElementAt(2) <= '9') || (d.ElementAt(2) == 'A' || d.ElementAt(2) == 'a' || d.ElementAt(2) == 'B' || d.ElementAt(2) == 'b' || d.ElementAt(2) == 'C' || d.ElementAt(2) == 'c' || d.ElementAt(2) == 'D' || d.ElementAt(2) == 'd' || d.ElementAt(2) == 'E' || d.ElementAt(2) == 'e' || d.ElementAt(2) == 'F' || d.ElementAt(2) == 'f')))
                                {
                                    // Example: "\x41B" gives res = 4 * 16 + 1 = 65. That is at
                                    // most 127, so "A" is added and then the remaining "B".
                                    res = val * 16 + Convert.ToInt32(d.Substring(2, 1), 16);
                                    // Two-digit values above 127 are not sent as one character.
                                    // Only the first digit is used, and the second digit is kept
                                    // as text. "\xFF" gives char 15 followed by "F", so expanded
                                    // codes stay within 0-127.
                                    if (res > 127)
                                    {
                                        sendback += (char)val + d.Substring(2, d.Length - 2);
                                    }
                                    else
                                    {
                                        // Both hex digits are consumed here, so the rest starts at
                                        // index 3.
                                        sendback += (char)res + d.Substring(3, d.Length - 3);
                                    }
                                }
                                else
                                {
                                    // A non-hex second character ends the code after one digit.
                                    // "\x4z" gives char 4 followed by "z".
                                    res = val;
                                    sendback += (char)res + d.Substring(2, d.Length - 2);
                                }
                            }
                            break;
                        // Unknown escape letters lose the backslash. "\q" becomes "q".
                        default:
                            // The whole piece, escape letter included, is copied. Only the
                            // backslash is dropped.
                            sendback += d.Substring(0, d.Length);
                            break;
                    }
                }
                else
                {
                    // An empty piece is written back as one backslash. An empty piece comes from a
                    // doubled backslash or a trailing backslash, so "a\\b" becomes "a\b".
                    sendback += "\\";
                }
            }
            // The result can be shorter or longer than the input, and it is sent without further
            // processing.
            return sendback;
        }

        /// <summary>
        /// Updates the settings window or the I/O combo boxes from an accepted AT response. It is
        /// only called when the response data is non-empty. The first line of the response is
        /// expected as "prefix:field,field,...". The fields are taken from the text after the first
        /// ':'.
        /// </summary>
        protected void CommandDcode(AtMessage response)
        {
            // Command is the text that was sent. Which field layout applies is chosen first by
            // device class and then by a substring of this command.
            string command = response.Command;
            string responseData = response.ResponseData;
            if (mDt50.DeviceClass.Equals(DT50Device.DT50DeviceClass.DT50B))
            {
                if (command.Contains("AMRS"))             //"AT*amrs"
                {
                    // If the module settings window was never opened, read-settings answers are
                    // only logged and nothing is updated.
                    if (Setting != null)
                    {
                        // In the DT50-B read-settings answer, every field is a 1-based index into
                        // its combo box. A reply field of 1 therefore selects item 0.
                        string[] newResponse = responseData.Split('\r')[0].Split(':')[1].Split(',');
                        // Int32.Parse throws if a field is not a number, and so does a field index
                        // past the end. This applies to every field read below.
                        Setting.BlueToothBaudrate.SelectedIndex = Int32.Parse(newResponse[0]) - 1;
                        Setting.BlueToothDataBits.SelectedIndex = Int32.Parse(newResponse[1]) - 1;
                        Setting.BlueToothStopBits.SelectedIndex = Int32.Parse(newResponse[2]) - 1;
                        Setting.BlueToothParity.SelectedIndex = Int32.Parse(newResponse[3]) - 1;
                        // Example: fields "5,1,1,2,1" select baud item 4, data-bit item 0,
                        // stop-bit item 0, parity item 1 and flow item 0.
                        Setting.BlueToothFlow.SelectedIndex = Int32.Parse(newResponse[4]) - 1;
                    }
                }
                else if (command.Contains("AMRIO"))        //"AT*amrio"
                {
                    // The DT50-B pin-read answer carries only the level. The pin is identified by
                    // looking for its number in the command text that was sent.
                    string level = responseData.Split('\r')[0].Split(':')[1].Split(',')[0];
                    // The pin numbers are fetched again for each answer, so they always match the
                    // device's current lists.
                    int[] inputpin = mDt50.getInputPinNumbers();
                    int[] outputpin = mDt50.getOutputPinNumbers();
                    // The branches are tried in the order input 1, input 2, output 1, output 2,
                    // and only the first whose number appears in the command text is updated.
                    if (command.Contains(Convert.ToString(inputpin[0])))
                    {
                        // A level of "0" selects index 0 (OFF) and "1" selects index 1 (ON). Any
                        // other level clears the box.
                        if (level == "0")
                        {
                            tbInputIO1.SelectedIndex = 0;
                        }
                        else if (level == "1")
                        {
                            tbInputIO1.SelectedIndex = 1;
                        }
                        else
                        {
                            tbInputIO1.SelectedIndex = -1;
                        }
                    }
                    else if (command.Contains(Convert.ToString(inputpin[1])))
                    {
                        if (level == "0")
                        {
                            tbInputIO2.SelectedIndex = 0;
                        }
                        else if (level == "1")
                        {
                            tbInputIO2.SelectedIndex = 1;
                        }
                        else
                        {
                            tbInputIO2.SelectedIndex = -1;
                        }
                    }
                    else if (command.Contains(Convert.ToString(outputpin[0])))
                    {
                        if (level == "0")
                        {
                            tbOutputIO1.SelectedIndex = 0;
                        }
                        else if (level == "1")
                        {
                            tbOutputIO1.SelectedIndex = 1;
                        }
                        else
                        {
                            tbOutputIO1.SelectedIndex = -1;
                        }
                    }
                    else if (command.Contains(Convert.ToString(outputpin[1])))
                    {
                        if (level == "0")
                        {
                            tbOutputIO2.SelectedIndex = 0;
                        }
                        else if (level == "1")
                        {
                            tbOutputIO2.SelectedIndex = 1;
                        }
                        else
                        {
                            tbOutputIO2.SelectedIndex = -1;
                        }
                    }
                }
            }
            else if (mDt50.DeviceClass.Equals(DT50Device.DT50DeviceClass.DT50M))
            {
                // Reached only for DT50-M devices. Commands matching neither UMRS nor UGPIOR are
                // only logged.
                if (command.Contains("UMRS"))
                {
                    if (Setting != null)
                    {
                        // In the DT50-M answer, baud, data bits and stop bits are matched by their
                        // item text. Parity and flow are 1-based indexes. Flow is field 1 and
                        // parity is field 4, which differs from the DT50-B order.
                        string[] newResponse = responseData.Split('\r')[0].Split(':')[1].Split(',');
                        // Field map: 0 baud, 1 flow, 2 data bits, 3 stop bits, 4 parity. The first
                        // three are set by item value, not by index.
                        Setting.BlueToothBaudrate.SelectedItem = (newResponse[0]);
                        Setting.BlueToothDataBits.SelectedItem = (newResponse[2]);
                        Setting.BlueToothStopBits.SelectedItem = (newResponse[3]);
                        Setting.BlueToothParity.SelectedIndex = Int32.Parse(newResponse[4]) - 1;
                        Setting.BlueToothFlow.SelectedIndex = Int32.Parse(newResponse[1]) - 1;
                    }
                }
                else if (command.Contains("UGPIOR"))
                {
                    // The DT50-M pin-read answer carries "pin,level". The pin is matched on the
                    // first field and the level is read from the second field.
                    string pin = responseData.Split('\r')[0].Split(':')[1].Split(',')[0];
                    // A reply with no comma after the colon makes index 1 throw here, before any
                    // box is changed.
                    string level = responseData.Split('\r')[0].Split(':')[1].Split(',')[1];
                    int[] inputpin = mDt50.getInputPinNumbers();
                    int[] outputpin = mDt50.getOutputPinNumbers();
                    // Output pins are checked before input pins here. In the DT50-B branch above,
                    // inputs are checked first.
                    if (pin == Convert.ToString(outputpin[0]))
                    {
                        if (level == "0")
                        {
                            tbOutputIO1.SelectedIndex = 0;
                        }
                        else if (level == "1")
                        {
                            tbOutputIO1.SelectedIndex = 1;
                        }
                        else
                        {
                            tbOutputIO1.SelectedIndex = -1;
                        }
                    }
                    else if (pin == Convert.ToString(outputpin[1]))
                    {
                        if (level == "0")
                        {
                            tbOutputIO2.SelectedIndex = 0;
                        }
                        else if (level == "1")
                        {
                            tbOutputIO2.SelectedIndex = 1;
                        }
                        else
                        {
                            tbOutputIO2.SelectedIndex = -1;
                        }
                    }
                    else if (pin == Convert.ToString(inputpin[0]))
                    {
                        if (level == "0")
                        {
                            tbInputIO1.SelectedIndex = 0;
                        }
                        else if (level == "1")
                        {
                            tbInputIO1.SelectedIndex = 1;
                        }
                        else
                        {
                            tbInputIO1.SelectedIndex = -1;
                        }
                    }
                    else if (pin == Convert.ToString(inputpin[1]))
                    {
                        if (level == "0")
                        {
                            tbInputIO2.SelectedIndex = 0;
                        }
                        else if (level == "1")
                        {
                            tbInputIO2.SelectedIndex = 1;
                        }
                        else
                        {
                            tbInputIO2.SelectedIndex = -1;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each stored value is parsed on its own. A missing or malformed value leaves that one
        /// field at the Dt50SerialSettings default, and the others still load.
        /// </summary>
        protected Dt50SerialSettings LoadSerialSettings()
        {
            // Fields keep the values set by the Dt50SerialSettings constructor unless the stored
            // value parses.
            Dt50SerialSettings toRet = new Dt50SerialSettings();

            try
            {
                // Int32.Parse throws on null or non-numeric text. The empty catch below leaves
                // BaudRate at its default.
                toRet.BaudRate = Int32.Parse(Properties.Settings.Default.LastBaud);
            }
            catch (Exception)
            {
            }
            try
            {
                toRet.DataBits = Int32.Parse(Properties.Settings.Default.LastDataBits);
            }
            catch (Exception)
            {
            }
            try
            {
                // Enum values are stored by name, such as "One" or "None", which Enum.Parse reads
                // back.
                toRet.StopBits = (StopBits)Enum.Parse(typeof(StopBits), Properties.Settings.Default.LastStopBits);
            }
            catch (Exception)
            {
            }
            try
            {
                // Enum.Parse is case-sensitive here. It also accepts a numeric string such as "2"
                // and yields that enum value.
                toRet.SerialParity = (Parity)Enum.Parse(typeof(Parity), Properties.Settings.Default.LastParity);
            }
            catch (Exception)
            {
            }
            try
            {
                toRet.FlowControl = (Handshake)Enum.Parse(typeof(Handshake), Properties.Settings.Default.LastFlowCtl);
            }
            catch (Exception)
            {
            }
            // Never throws for bad stored data. At worst it returns an all-default object.
            return toRet;
        }

        /// <summary>
        /// Writes all five values as strings and saves them to user settings. Enums are written
        /// with ToString, which is the form LoadSerialSettings parses.
        /// </summary>
        protected void SaveSerialSettings(Dt50SerialSettings toSave)
        {
            // The five values are written in a different order than LoadSerialSettings reads them.
            // Order does not matter, because each has its own setting key.
            Properties.Settings.Default.LastBaud = toSave.BaudRate.ToString();
            Properties.Settings.Default.LastDataBits = toSave.DataBits.ToString();
            Properties.Settings.Default.LastParity = toSave.SerialParity.ToString();
            Properties.Settings.Default.LastFlowCtl = toSave.FlowControl.ToString();
            Properties.Settings.Default.LastStopBits = toSave.StopBits.ToString();
            // Save persists the user-scope settings, so the next Main_Load reads these values.
            Properties.Settings.Default.Save();
        }

        #region DT50WrapperEvents

        /// <summary>
        /// Logs the mode in words, then updates the buttons. Both happen for every reported mode,
        /// including unknown ones.
        /// </summary>
        protected void DT50_ModeChanged(DT50Device sender, DT50Device.DT50DeviceMode newMode)
        {
            if (newMode.Equals(DT50Device.DT50DeviceMode.AtMode))
            {
                this.writeOutput("DT50Mode", "Device Entered AT Mode");
            }
            else if (newMode.Equals(DT50Device.DT50DeviceMode.DataMode))
            {
                this.writeOutput("DT50Mode", "Device Entered Data Mode");
            }
            else
            {
                this.writeOutput("DT50Mode", "Device Reports Unknown Mode");
            }
            UpdateInterfaceMode(newMode);
        }

        /// <summary>
        /// Locks the port controls while connecting or connected. On Connected the mode buttons are
        /// set from the device's current mode rather than fixed here.
        /// </summary>
        protected void DT50_ConnectionStateChanged(DT50Device sender, DT50Device.DT50ConnectionState newState)
        {
            // Only Connecting, Connected and Disconnected are handled. Any other state changes
            // nothing.
            switch (newState)
            {
                case (DT50Device.DT50ConnectionState.Connecting):
                    {
                        this.writeOutput("ConnectionState", "Connecting...");
                        // While connecting, every control that could start another connect, send
                        // or close is disabled.
                        this.bATMode.Enabled = false;
                        this.bConnect.Enabled = false;
                        this.bSendSerial.Enabled = false;
                        this.cbComPort.Enabled = false;
                        this.bClosePort.Enabled = false;
                        break;
                    }
                case (DT50Device.DT50ConnectionState.Connected):
                    {
                        this.writeOutput("ConnectionState", "Connected");
                        this.bATMode.Enabled = false;
                        this.bConnect.Enabled = false;
                        this.bClosePort.Enabled = true;
                        this.bSendSerial.Enabled = true;
                        this.cbComPort.Enabled = false;
                        // This runs after the Command button is disabled above, so the mode
                        // decides its final state.
                        this.UpdateInterfaceMode(Main.mDt50.CurrentDeviceMode);
                        break;
                    }
                case (DT50Device.DT50ConnectionState.Disconnected):
                    {
                        this.writeOutput("ConnectionState", "Disconnected");
                        this.bATMode.Enabled = false;
                        // Connect and port selection come back on. The Data button, the I/O group
                        // and the module settings menu keep whatever UpdateInterfaceMode last set.
                        this.bConnect.Enabled = true;
                        this.bSendSerial.Enabled = false;
                        this.cbComPort.Enabled = true;
                        this.bClosePort.Enabled = false;
                        break;
                    }
            }
        }

        protected void DT50_ErrorMessage(DT50Device sender, String error)
        {
            // The asterisks make device errors easy to spot among ordinary log lines.
            this.writeOutput("**DT50Error**", error);
        }

        protected void DT50_ReceivedData(DT50Device sender, String data)
        {
            // Incoming data goes through writeOutput, so control bytes in it are shown as hex
            // codes.
            writeOutput("RCV >>>", data);
        }

        protected void DT50_ReceivedAtEvent(DT50Device sender, String unsolicitedEventData)
        {
            // Unsolicited events are only logged. They never reach CommandDcode.
            this.writeOutput("AT Event >>>", unsolicitedEventData);
        }

        /// <summary>
        /// Logs each finished AT command by its result. Only accepted commands with response data
        /// are passed on to CommandDcode.
        /// </summary>
        protected void DT50_ReceivedAtResponse(DT50Device sender, AtMessage response)
        {
            // Result values not listed below are ignored and produce no log line.
            switch (response.CommandResult)
            {
                case (AtMessage.AtCommandResult.CommandAcceptedByDevice):
                    {
                        if (response.ResponseData.Equals(String.Empty))
                        {
                            this.writeOutput("AtResponse", String.Format("Command accepted\r\n\tCMD:\r\n\t\t{0} \r\n\tNo response data from device", response.CommandPrintable));
                        }
                        else
                        {
                            // Each CR in the response becomes CR, LF and two tabs, so multi-line
                            // answers stay indented under the command in the log.
                            writeOutput("AtResponse", String.Format("Command accepted\r\n\tCMD:\r\n\t\t{0} \r\n\tResponse data: \r\n\t\t{1}", response.CommandPrintable,
                                 response.ResponseData.Replace("\r", "\r\n\t\t")));
                            // CommandDcode runs after the log line is written, so the answer stays
                            // in the log even if decoding throws.
                            this.CommandDcode(response);

                        }
                        break;
                    }
                case (AtMessage.AtCommandResult.CommandRejectedByDevice):
                    {
                        this.writeOutput("AtResponse", String.Format("Command rejected by remote device.\r\n\tCMD:\r\n\t\t{0}", response.CommandPrintable));
                        break;
                    }
                case (AtMessage.AtCommandResult.ResponseParseError):
                    {
                        this.writeOutput("AtResponse", String.Format("Failed to parse response from device.\r\n\tCMD:\r\n\t\t{0}", response.CommandPrintable));
                        break;
                    }
                case (AtMessage.AtCommandResult.ResponseTimeoutError):
                    {
                        this.writeOutput("AtResponse", String.Format("Timed out waiting for device response.\r\n\tCMD:\r\n\t\t{0}", response.CommandPrintable));
                        break;
                    }
                case (AtMessage.AtCommandResult.TransmissionError):
                    {
                        // Unlike the other cases, this message does not include the command text.
                        this.writeOutput("AtResponse", "Failed to send AT command to device");
                        break;
                    }
            }
        }

        #endregion DT50WrapperEvents

        #region resxandworkerfunc

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Of the objects built in InitializeComponent, only tReadInputs and serialPort1 are
            // added to components. The controls are disposed through the form's control tree by
            // base.Dispose.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and lays out every control and wires the click handlers. At start Command and
        /// Connect are enabled, while Data, Send, Close Port, the I/O group and the module settings
        /// menu are disabled until connection and mode events enable them.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Main));
            this.gbSerialContainer = new System.Windows.Forms.GroupBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.bDataMode = new System.Windows.Forms.Button();
            this.bATMode = new System.Windows.Forms.Button();
            this.bClearOutput = new System.Windows.Forms.Button();
            this.cbTerminChar = new System.Windows.Forms.ComboBox();
            this.tbOutput = new System.Windows.Forms.RichTextBox();
            this.bSendSerial = new System.Windows.Forms.Button();
            this.tbSendSerial = new System.Windows.Forms.TextBox();
            this.bClosePort = new System.Windows.Forms.Button();
            this.bwLoadPorts = new System.ComponentModel.BackgroundWorker();
            this.bwModeSwitch = new System.ComponentModel.BackgroundWorker();
            this.bwSendSerial = new System.ComponentModel.BackgroundWorker();
            this.bwDatamodeReader = new System.ComponentModel.BackgroundWorker();
            this.bwAtModeReader = new System.ComponentModel.BackgroundWorker();
            this.bwSendAt = new System.ComponentModel.BackgroundWorker();
            this.tReadInputs = new System.Windows.Forms.Timer(this.components);
            this.gbSelectDevice = new System.Windows.Forms.GroupBox();
            this.bRefreshCom = new System.Windows.Forms.Button();
            this.bConnect = new System.Windows.Forms.Button();
            this.cbComPort = new System.Windows.Forms.ComboBox();
            this.lComPort = new System.Windows.Forms.Label();
            this.lComPortWriteError = new System.Windows.Forms.Label();
            this.bwSerialConnect = new System.ComponentModel.BackgroundWorker();
            this.serialBlueToothSettingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.dT50QuickStartGuideDT50BToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.dT50QuickStartGuideDT50MToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.dT50ATCommandGuideDT50BToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.dT50ATCommandGuideDT50MToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.advancedToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.serialPortSettingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.closeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.closeDT50BluetoothToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.gbIoContainer = new System.Windows.Forms.GroupBox();
            this.tbOutputIO2 = new System.Windows.Forms.ComboBox();
            this.tbOutputIO1 = new System.Windows.Forms.ComboBox();
            this.tbInputIO2 = new System.Windows.Forms.ComboBox();
            this.tbInputIO1 = new System.Windows.Forms.ComboBox();
            this.tbGPIOWrite2 = new System.Windows.Forms.Button();
            this.tbGPIOWrite1 = new System.Windows.Forms.Button();
            this.tbGPIORead2 = new System.Windows.Forms.Button();
            this.tbGPIORead1 = new System.Windows.Forms.Button();
            this.tbConfigIO = new System.Windows.Forms.Button();
            this.serialPort1 = new System.IO.Ports.SerialPort(this.components);
            this.gbSerialContainer.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.gbSelectDevice.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            this.gbIoContainer.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbSerialContainer
            // 
            this.gbSerialContainer.Controls.Add(this.groupBox1);
            this.gbSerialContainer.Controls.Add(this.bClearOutput);
            this.gbSerialContainer.Controls.Add(this.cbTerminChar);
            this.gbSerialContainer.Controls.Add(this.tbOutput);
            this.gbSerialContainer.Controls.Add(this.bSendSerial);
            this.gbSerialContainer.Controls.Add(this.tbSendSerial);
            this.gbSerialContainer.Location = new System.Drawing.Point(11, 251);
            this.gbSerialContainer.Name = "gbSerialContainer";
            this.gbSerialContainer.Size = new System.Drawing.Size(395, 271);
            this.gbSerialContainer.TabIndex = 12;
            this.gbSerialContainer.TabStop = false;
            this.gbSerialContainer.Text = "Serial Communication";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.bDataMode);
            this.groupBox1.Controls.Add(this.bATMode);
            this.groupBox1.Location = new System.Drawing.Point(7, 216);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(2);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(2);
            this.groupBox1.Size = new System.Drawing.Size(227, 50);
            this.groupBox1.TabIndex = 17;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Operating Mode";
            // 
            // bDataMode
            // 
            this.bDataMode.Enabled = false;
            this.bDataMode.Location = new System.Drawing.Point(110, 22);
            this.bDataMode.Name = "bDataMode";
            this.bDataMode.Size = new System.Drawing.Size(80, 23);
            this.bDataMode.TabIndex = 15;
            this.bDataMode.Text = "Data";
            this.bDataMode.UseVisualStyleBackColor = true;
            this.bDataMode.Click += new System.EventHandler(bDataMode_Click);
            // 
            // bATMode
            // 
            this.bATMode.Location = new System.Drawing.Point(7, 22);
            this.bATMode.Name = "bATMode";
            this.bATMode.Size = new System.Drawing.Size(80, 23);
            this.bATMode.TabIndex = 14;
            this.bATMode.Text = "Command";
            this.bATMode.UseVisualStyleBackColor = true;
            this.bATMode.Click += new System.EventHandler(this.bATMode_Click);
            // 
            // bClearOutput
            // 
            this.bClearOutput.Location = new System.Drawing.Point(294, 222);
            this.bClearOutput.Name = "bClearOutput";
            this.bClearOutput.Size = new System.Drawing.Size(75, 23);
            this.bClearOutput.TabIndex = 16;
            this.bClearOutput.Text = "Clear";
            this.bClearOutput.UseVisualStyleBackColor = true;
            this.bClearOutput.Click += new System.EventHandler(this.bClearOutput_Click);
            // 
            // cbTerminChar
            // 
            this.cbTerminChar.FormattingEnabled = true;
            this.cbTerminChar.Items.AddRange(new object[] {
            "None",
            "CR",
            "CR+LF"});
            this.cbTerminChar.Location = new System.Drawing.Point(232, 193);
            this.cbTerminChar.Margin = new System.Windows.Forms.Padding(2);
            this.cbTerminChar.Name = "cbTerminChar";
            this.cbTerminChar.Size = new System.Drawing.Size(58, 21);
            this.cbTerminChar.TabIndex = 15;
            // 
            // tbOutput
            // 
            this.tbOutput.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.tbOutput.HideSelection = false;
            this.tbOutput.Location = new System.Drawing.Point(7, 18);
            this.tbOutput.Margin = new System.Windows.Forms.Padding(2);
            this.tbOutput.Name = "tbOutput";
            this.tbOutput.ReadOnly = true;
            this.tbOutput.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.ForcedVertical;
            this.tbOutput.Size = new System.Drawing.Size(384, 171);
            this.tbOutput.TabIndex = 3;
            this.tbOutput.Text = "";
            // 
            // bSendSerial
            // 
            this.bSendSerial.Enabled = false;
            this.bSendSerial.Location = new System.Drawing.Point(293, 193);
            this.bSendSerial.Name = "bSendSerial";
            this.bSendSerial.Size = new System.Drawing.Size(80, 20);
            this.bSendSerial.TabIndex = 2;
            this.bSendSerial.Text = "Send";
            this.bSendSerial.UseVisualStyleBackColor = true;
            this.bSendSerial.Click += new System.EventHandler(this.bSendSerial_Click);
            // 
            // tbSendSerial
            // 
            this.tbSendSerial.Location = new System.Drawing.Point(14, 193);
            this.tbSendSerial.Name = "tbSendSerial";
            this.tbSendSerial.Size = new System.Drawing.Size(215, 20);
            this.tbSendSerial.TabIndex = 1;
            // 
            // bClosePort
            // 
            this.bClosePort.Enabled = false;
            this.bClosePort.Location = new System.Drawing.Point(282, 45);
            this.bClosePort.Margin = new System.Windows.Forms.Padding(2);
            this.bClosePort.Name = "bClosePort";
            this.bClosePort.Size = new System.Drawing.Size(91, 34);
            this.bClosePort.TabIndex = 13;
            this.bClosePort.Text = "Close Port";
            this.bClosePort.UseVisualStyleBackColor = true;
            this.bClosePort.Click += new System.EventHandler(this.bClosePort_Click);
            // 
            // bwModeSwitch
            // 
            this.bwModeSwitch.WorkerReportsProgress = true;
            // 
            // bwDatamodeReader
            // 
            this.bwDatamodeReader.WorkerReportsProgress = true;
            this.bwDatamodeReader.WorkerSupportsCancellation = true;
            // 
            // bwAtModeReader
            // 
            this.bwAtModeReader.WorkerReportsProgress = true;
            this.bwAtModeReader.WorkerSupportsCancellation = true;
            // 
            // tReadInputs
            // 
            this.tReadInputs.Interval = 500;
            // 
            // gbSelectDevice
            // 
            this.gbSelectDevice.Controls.Add(this.bRefreshCom);
            this.gbSelectDevice.Controls.Add(this.bConnect);
            this.gbSelectDevice.Controls.Add(this.cbComPort);
            this.gbSelectDevice.Controls.Add(this.bClosePort);
            this.gbSelectDevice.Controls.Add(this.lComPort);
            this.gbSelectDevice.Location = new System.Drawing.Point(11, 36);
            this.gbSelectDevice.Margin = new System.Windows.Forms.Padding(2);
            this.gbSelectDevice.Name = "gbSelectDevice";
            this.gbSelectDevice.Padding = new System.Windows.Forms.Padding(2);
            this.gbSelectDevice.Size = new System.Drawing.Size(395, 84);
            this.gbSelectDevice.TabIndex = 14;
            this.gbSelectDevice.TabStop = false;
            this.gbSelectDevice.Text = "Select Device";
            // 
            // bRefreshCom
            // 
            this.bRefreshCom.Location = new System.Drawing.Point(181, 45);
            this.bRefreshCom.Margin = new System.Windows.Forms.Padding(2);
            this.bRefreshCom.Name = "bRefreshCom";
            this.bRefreshCom.Size = new System.Drawing.Size(78, 34);
            this.bRefreshCom.TabIndex = 14;
            this.bRefreshCom.Text = "Refresh";
            this.bRefreshCom.UseVisualStyleBackColor = true;
            this.bRefreshCom.Click += new System.EventHandler(this.bRefreshCom_Click);
            // 
            // bConnect
            // 
            this.bConnect.Location = new System.Drawing.Point(70, 45);
            this.bConnect.Name = "bConnect";
            this.bConnect.Size = new System.Drawing.Size(89, 33);
            this.bConnect.TabIndex = 13;
            this.bConnect.Text = "Connect";
            this.bConnect.UseVisualStyleBackColor = true;
            this.bConnect.Click += new System.EventHandler(this.bConnect_Click);
            // 
            // cbComPort
            // 
            this.cbComPort.ForeColor = System.Drawing.SystemColors.WindowText;
            this.cbComPort.FormattingEnabled = true;
            this.cbComPort.Location = new System.Drawing.Point(70, 18);
            this.cbComPort.Name = "cbComPort";
            this.cbComPort.Size = new System.Drawing.Size(304, 21);
            this.cbComPort.TabIndex = 12;
            // 
            // lComPort
            // 
            this.lComPort.AutoSize = true;
            this.lComPort.Location = new System.Drawing.Point(11, 21);
            this.lComPort.Name = "lComPort";
            this.lComPort.Size = new System.Drawing.Size(53, 13);
            this.lComPort.TabIndex = 11;
            this.lComPort.Text = "COM Port";
            // 
            // lComPortWriteError
            // 
            this.lComPortWriteError.AutoSize = true;
            this.lComPortWriteError.ForeColor = System.Drawing.Color.Firebrick;
            this.lComPortWriteError.Location = new System.Drawing.Point(9, 525);
            this.lComPortWriteError.Name = "lComPortWriteError";
            this.lComPortWriteError.Size = new System.Drawing.Size(361, 13);
            this.lComPortWriteError.TabIndex = 13;
            this.lComPortWriteError.Text = "*** Error - Unable to Write to Bluetooth COM Port - Select Correct COM Port";
            this.lComPortWriteError.Visible = false;
            // 
            // bwSerialConnect
            // 
            this.bwSerialConnect.WorkerReportsProgress = true;
            this.bwSerialConnect.WorkerSupportsCancellation = true;
            // 
            // serialBlueToothSettingsToolStripMenuItem
            // 
            this.serialBlueToothSettingsToolStripMenuItem.Enabled = false;
            this.serialBlueToothSettingsToolStripMenuItem.Name = "serialBlueToothSettingsToolStripMenuItem";
            this.serialBlueToothSettingsToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
            this.serialBlueToothSettingsToolStripMenuItem.Text = "DT50 Module Settings";
            this.serialBlueToothSettingsToolStripMenuItem.ToolTipText = "Must be in Command mode to access these settings";
            this.serialBlueToothSettingsToolStripMenuItem.Click += new System.EventHandler(this.serialCommSettingsToolStripMenuItem_Click);
            // 
            // aboutToolStripMenuItem1
            // 
            this.aboutToolStripMenuItem1.Name = "aboutToolStripMenuItem1";
            this.aboutToolStripMenuItem1.Size = new System.Drawing.Size(261, 22);
            this.aboutToolStripMenuItem1.Text = "About";
            this.aboutToolStripMenuItem1.Click += new System.EventHandler(this.aboutToolStripMenuItem1_Click);
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.aboutToolStripMenuItem1,
            this.dT50QuickStartGuideDT50BToolStripMenuItem,
            this.dT50QuickStartGuideDT50MToolStripMenuItem,
            this.dT50ATCommandGuideDT50BToolStripMenuItem,
            this.dT50ATCommandGuideDT50MToolStripMenuItem});
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new System.Drawing.Size(44, 22);
            this.aboutToolStripMenuItem.Text = "Help";
            // 
            // dT50QuickStartGuideDT50BToolStripMenuItem
            // 
            this.dT50QuickStartGuideDT50BToolStripMenuItem.Name = "dT50QuickStartGuideDT50BToolStripMenuItem";
            this.dT50QuickStartGuideDT50BToolStripMenuItem.Size = new System.Drawing.Size(261, 22);
            this.dT50QuickStartGuideDT50BToolStripMenuItem.Text = "DT50 Quick Start Guide (DT50-B)";
            this.dT50QuickStartGuideDT50BToolStripMenuItem.Click += new System.EventHandler(this.dT50QuickStartGuideDT50BToolStripMenuItem_Click);
            // 
            // dT50QuickStartGuideDT50MToolStripMenuItem
            // 
            this.dT50QuickStartGuideDT50MToolStripMenuItem.Name = "dT50QuickStartGuideDT50MToolStripMenuItem";
            this.dT50QuickStartGuideDT50MToolStripMenuItem.Size = new System.Drawing.Size(261, 22);
            this.dT50QuickStartGuideDT50MToolStripMenuItem.Text = "DT50 Quick Start Guide (DT50-M)";
            this.dT50QuickStartGuideDT50MToolStripMenuItem.Click += new System.EventHandler(this.dT50QuickStartGuideDT50MToolStripMenuItem_Click);
            // 
            // dT50ATCommandGuideDT50BToolStripMenuItem
            // 
            this.dT50ATCommandGuideDT50BToolStripMenuItem.Name = "dT50ATCommandGuideDT50BToolStripMenuItem";
            this.dT50ATCommandGuideDT50BToolStripMenuItem.Size = new System.Drawing.Size(261, 22);
            this.dT50ATCommandGuideDT50BToolStripMenuItem.Text = "DT50 AT Command Guide (DT50-B)";
            this.dT50ATCommandGuideDT50BToolStripMenuItem.Click += new System.EventHandler(this.dT50ATCommandGuideDT50BToolStripMenuItem_Click);
            // 
            // dT50ATCommandGuideDT50MToolStripMenuItem
            // 
            this.dT50ATCommandGuideDT50MToolStripMenuItem.Name = "dT50ATCommandGuideDT50MToolStripMenuItem";
            this.dT50ATCommandGuideDT50MToolStripMenuItem.Size = new System.Drawing.Size(261, 22);
            this.dT50ATCommandGuideDT50MToolStripMenuItem.Text = "DT50 AT Command Guide (DT50-M)";
            this.dT50ATCommandGuideDT50MToolStripMenuItem.Click += new System.EventHandler(this.dT50ATCommandGuideDT50MToolStripMenuItem_Click);
            // 
            // advancedToolStripMenuItem
            // 
            this.advancedToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.serialBlueToothSettingsToolStripMenuItem,
            this.serialPortSettingsToolStripMenuItem});
            this.advancedToolStripMenuItem.Name = "advancedToolStripMenuItem";
            this.advancedToolStripMenuItem.Size = new System.Drawing.Size(61, 22);
            this.advancedToolStripMenuItem.Text = "Settings";
            // 
            // serialPortSettingsToolStripMenuItem
            // 
            this.serialPortSettingsToolStripMenuItem.Name = "serialPortSettingsToolStripMenuItem";
            this.serialPortSettingsToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
            this.serialPortSettingsToolStripMenuItem.Text = "Serial Port Settings";
            this.serialPortSettingsToolStripMenuItem.Click += new System.EventHandler(this.serialPortSettingsToolStripMenuItem_Click);
            // 
            // menuStrip1
            // 
            this.menuStrip1.BackColor = System.Drawing.Color.Silver;
            this.menuStrip1.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.aboutToolStripMenuItem,
            this.advancedToolStripMenuItem,
            this.closeToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Padding = new System.Windows.Forms.Padding(4, 1, 0, 1);
            this.menuStrip1.Size = new System.Drawing.Size(417, 24);
            this.menuStrip1.TabIndex = 10;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // closeToolStripMenuItem
            // 
            this.closeToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.closeDT50BluetoothToolStripMenuItem});
            this.closeToolStripMenuItem.Name = "closeToolStripMenuItem";
            this.closeToolStripMenuItem.Size = new System.Drawing.Size(48, 22);
            this.closeToolStripMenuItem.Text = "Close";
            // 
            // closeDT50BluetoothToolStripMenuItem
            // 
            this.closeDT50BluetoothToolStripMenuItem.Name = "closeDT50BluetoothToolStripMenuItem";
            this.closeDT50BluetoothToolStripMenuItem.Size = new System.Drawing.Size(232, 22);
            this.closeDT50BluetoothToolStripMenuItem.Text = "Close DT50 Bluetooth Console";
            this.closeDT50BluetoothToolStripMenuItem.Click += new System.EventHandler(this.closeDT50BluetoothToolStripMenuItem_Click);
            // 
            // gbIoContainer
            // 
            this.gbIoContainer.Controls.Add(this.tbOutputIO2);
            this.gbIoContainer.Controls.Add(this.tbOutputIO1);
            this.gbIoContainer.Controls.Add(this.tbInputIO2);
            this.gbIoContainer.Controls.Add(this.tbInputIO1);
            this.gbIoContainer.Controls.Add(this.tbGPIOWrite2);
            this.gbIoContainer.Controls.Add(this.tbGPIOWrite1);
            this.gbIoContainer.Controls.Add(this.tbGPIORead2);
            this.gbIoContainer.Controls.Add(this.tbGPIORead1);
            this.gbIoContainer.Controls.Add(this.tbConfigIO);
            this.gbIoContainer.Enabled = false;
            this.gbIoContainer.Location = new System.Drawing.Point(11, 126);
            this.gbIoContainer.Name = "gbIoContainer";
            this.gbIoContainer.Size = new System.Drawing.Size(395, 118);
            this.gbIoContainer.TabIndex = 11;
            this.gbIoContainer.TabStop = false;
            this.gbIoContainer.Text = "Digital I/O";
            // 
            // tbOutputIO2
            // 
            this.tbOutputIO2.FormattingEnabled = true;
            this.tbOutputIO2.Items.AddRange(new object[] {
            "OFF",
            "ON"});
            this.tbOutputIO2.Location = new System.Drawing.Point(195, 85);
            this.tbOutputIO2.Margin = new System.Windows.Forms.Padding(2);
            this.tbOutputIO2.Name = "tbOutputIO2";
            this.tbOutputIO2.Size = new System.Drawing.Size(82, 21);
            this.tbOutputIO2.TabIndex = 27;
            // 
            // tbOutputIO1
            // 
            this.tbOutputIO1.FormattingEnabled = true;
            this.tbOutputIO1.Items.AddRange(new object[] {
            "OFF",
            "ON"});
            this.tbOutputIO1.Location = new System.Drawing.Point(195, 63);
            this.tbOutputIO1.Margin = new System.Windows.Forms.Padding(2);
            this.tbOutputIO1.Name = "tbOutputIO1";
            this.tbOutputIO1.Size = new System.Drawing.Size(82, 21);
            this.tbOutputIO1.TabIndex = 26;
            // 
            // tbInputIO2
            // 
            this.tbInputIO2.FormattingEnabled = true;
            this.tbInputIO2.Items.AddRange(new object[] {
            "OFF",
            "ON"});
            this.tbInputIO2.Location = new System.Drawing.Point(195, 40);
            this.tbInputIO2.Margin = new System.Windows.Forms.Padding(2);
            this.tbInputIO2.Name = "tbInputIO2";
            this.tbInputIO2.Size = new System.Drawing.Size(82, 21);
            this.tbInputIO2.TabIndex = 25;
            // 
            // tbInputIO1
            // 
            this.tbInputIO1.FormattingEnabled = true;
            this.tbInputIO1.Items.AddRange(new object[] {
            "OFF",
            "ON"});
            this.tbInputIO1.Location = new System.Drawing.Point(195, 18);
            this.tbInputIO1.Margin = new System.Windows.Forms.Padding(2);
            this.tbInputIO1.Name = "tbInputIO1";
            this.tbInputIO1.Size = new System.Drawing.Size(82, 21);
            this.tbInputIO1.TabIndex = 24;
            // 
            // tbGPIOWrite2
            // 
            this.tbGPIOWrite2.Location = new System.Drawing.Point(297, 83);
            this.tbGPIOWrite2.Margin = new System.Windows.Forms.Padding(2);
            this.tbGPIOWrite2.Name = "tbGPIOWrite2";
            this.tbGPIOWrite2.Size = new System.Drawing.Size(77, 20);
            this.tbGPIOWrite2.TabIndex = 23;
            this.tbGPIOWrite2.Text = "Write I/O 2";
            this.tbGPIOWrite2.UseVisualStyleBackColor = true;
            this.tbGPIOWrite2.Click += new System.EventHandler(this.tbGPIOWrite2_Click);
            // 
            // tbGPIOWrite1
            // 
            this.tbGPIOWrite1.Location = new System.Drawing.Point(297, 62);
            this.tbGPIOWrite1.Margin = new System.Windows.Forms.Padding(2);
            this.tbGPIOWrite1.Name = "tbGPIOWrite1";
            this.tbGPIOWrite1.Size = new System.Drawing.Size(77, 19);
            this.tbGPIOWrite1.TabIndex = 21;
            this.tbGPIOWrite1.Text = "Write I/O 1";
            this.tbGPIOWrite1.UseVisualStyleBackColor = true;
            this.tbGPIOWrite1.Click += new System.EventHandler(this.tbGPIOWrite1_Click);
            // 
            // tbGPIORead2
            // 
            this.tbGPIORead2.Location = new System.Drawing.Point(297, 40);
            this.tbGPIORead2.Margin = new System.Windows.Forms.Padding(2);
            this.tbGPIORead2.Name = "tbGPIORead2";
            this.tbGPIORead2.Size = new System.Drawing.Size(77, 21);
            this.tbGPIORead2.TabIndex = 19;
            this.tbGPIORead2.Text = "Read I/O 2";
            this.tbGPIORead2.UseVisualStyleBackColor = true;
            this.tbGPIORead2.Click += new System.EventHandler(this.tbGPIORead2_Click);
            // 
            // tbGPIORead1
            // 
            this.tbGPIORead1.Location = new System.Drawing.Point(297, 18);
            this.tbGPIORead1.Margin = new System.Windows.Forms.Padding(2);
            this.tbGPIORead1.Name = "tbGPIORead1";
            this.tbGPIORead1.Size = new System.Drawing.Size(77, 21);
            this.tbGPIORead1.TabIndex = 18;
            this.tbGPIORead1.Text = "Read I/O 1";
            this.tbGPIORead1.UseVisualStyleBackColor = true;
            this.tbGPIORead1.Click += new System.EventHandler(this.tbGPIORead1_Click);
            // 
            // tbConfigIO
            // 
            this.tbConfigIO.Location = new System.Drawing.Point(30, 38);
            this.tbConfigIO.Margin = new System.Windows.Forms.Padding(2);
            this.tbConfigIO.Name = "tbConfigIO";
            this.tbConfigIO.Size = new System.Drawing.Size(83, 53);
            this.tbConfigIO.TabIndex = 3;
            this.tbConfigIO.Text = "Run I/O Configuration";
            this.tbConfigIO.UseVisualStyleBackColor = true;
            this.tbConfigIO.Click += new System.EventHandler(this.tbConfigIO_Click);
            // 
            // serialPort1
            // 
            this.serialPort1.BaudRate = 115200;
            // 
            // Main
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(417, 544);
            this.Controls.Add(this.gbSerialContainer);
            this.Controls.Add(this.gbSelectDevice);
            this.Controls.Add(this.lComPortWriteError);
            this.Controls.Add(this.menuStrip1);
            this.Controls.Add(this.gbIoContainer);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Main";
            this.Text = "DT50 Bluetooth Console";
            this.Load += new System.EventHandler(this.Main_Load);
            this.gbSerialContainer.ResumeLayout(false);
            this.gbSerialContainer.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.gbSelectDevice.ResumeLayout(false);
            this.gbSelectDevice.PerformLayout();
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.gbIoContainer.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion resxandworkerfunc
    }
}
