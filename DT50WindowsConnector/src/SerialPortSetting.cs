/*
 * Displays and edits the serial line parameters held in a Dt50SerialSettings object: baud rate,
 * data bits, stop bits, parity and flow control. The constructor builds the controls, then copies
 * the settings into the combo boxes, and assigning SerialParameters repeats that copy. Pressing OK
 * checks that each box has a selection and parses the selections back into the same settings
 * object. When Main.mDt50 is not null, it also pushes the values onto that object's port and its
 * SerialSettings, then closes. Cancel closes without writing anything.
 */
using FenreTra;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO.Ports;
using System.Management;
using System.Windows.Forms;

namespace DT50WindowsConnector
{
    public class SerialPortSetting : Form
    {
        /// <summary>
        /// Read when the combo boxes are filled, and overwritten field by field when OK succeeds.
        /// </summary>
        protected Dt50SerialSettings mSerialSettings;

        private IContainer components;

        private Label label6;

        private Label label2;

        private Label label5;

        private Label label4;

        private Label label3;

        public ComboBox SerialPortStopBits;

        public ComboBox SerialPortBits;

        public ComboBox SerialPortFlow;

        public ComboBox SerialPortParity;

        public ComboBox SerialPortBaudrate;

        private Button SerialPortOK;

        private Button SerialPortCancel;

        private GroupBox groupBox1;

        public Dt50SerialSettings SerialParameters
        {
            get
            {
                return this.mSerialSettings;
            }
            set
            {
                this.mSerialSettings = value;
                // Refreshes every combo box so the display matches the newly assigned object.
                this.updateInterface();
            }
        }

        public SerialPortSetting(Dt50SerialSettings settings)
        {
            // Must run first, because updateInterface selects items in combo boxes that this call
            // creates and fills.
            this.InitializeComponent();
            this.mSerialSettings = settings;
            this.updateInterface();
        }

        protected void updateInterface()
        {
            try
            {
                // The number's text must equal an item exactly, e.g. 9600 gives "9600". Any
                // exception leaves the box with no selection.
                this.SerialPortBaudrate.SelectedItem = this.mSerialSettings.BaudRate.ToString();
            }
            catch (Exception)
            {
                this.SerialPortBaudrate.SelectedIndex = -1;
            }

            try
            {
                this.SerialPortBits.SelectedItem = this.mSerialSettings.DataBits.ToString();
            }
            catch (Exception)
            {
                this.SerialPortBits.SelectedIndex = -1;
            }

            try
            {
                // The enum name, such as "One" or "Two", is matched against the item list, and
                // only those two values have items.
                this.SerialPortStopBits.SelectedItem = this.mSerialSettings.StopBits.ToString();
            }
            catch (Exception)
            {
                this.SerialPortStopBits.SelectedIndex = -1;
            }

            // Only None and XOnXOff map to the items "None" and "Enabled". Any other handshake
            // leaves no selection, so OK will ask for one.
            if (this.mSerialSettings.FlowControl.Equals(Handshake.None))
            {
                this.SerialPortFlow.SelectedIndex = 0;
            }
            else if (this.mSerialSettings.FlowControl.Equals(Handshake.XOnXOff))
            {
                this.SerialPortFlow.SelectedIndex = 1;
            }
            else
            {
                this.SerialPortFlow.SelectedIndex = -1;
            }

            try
            {
                // Sets Text to the enum name, e.g. "Even", rather than setting SelectedItem.
                this.SerialPortParity.Text = this.mSerialSettings.SerialParity.ToString();
            }
            catch (Exception)
            {
                this.SerialPortParity.SelectedIndex = -1;
            }
        }

        private void SerialPortSetting_Load(object sender, EventArgs e)
        {
        }

        private void SerialPortOK_Click(object sender, EventArgs e)
        {
            try
            {
                // The checks run in this order and stop at the first box with index -1, so each
                // press shows at most one message.
                if (this.SerialPortBaudrate.SelectedIndex < 0)
                {
                    MessageBox.Show("Select a Baud Rate");
                    return;
                }

                if (this.SerialPortBits.SelectedIndex < 0)
                {
                    MessageBox.Show("Select Data Bits");
                    return;
                }

                if (this.SerialPortFlow.SelectedIndex < 0)
                {
                    MessageBox.Show("Select Flow Control");
                    return;
                }

                if (this.SerialPortParity.SelectedIndex < 0)
                {
                    MessageBox.Show("Select Parity");
                    return;
                }

                if (this.SerialPortStopBits.SelectedIndex < 0)
                {
                    MessageBox.Show("Select Stop Bits");
                    return;
                }

                // Items are strings: int.Parse turns "9600" into 9600, and Enum.Parse turns "Two"
                // into StopBits.Two or "Mark" into Parity.Mark. If a parse throws, fields assigned
                // before it stay changed and the dialog stays open.
                this.mSerialSettings.BaudRate = int.Parse(this.SerialPortBaudrate.SelectedItem.ToString());
                this.mSerialSettings.DataBits = int.Parse(this.SerialPortBits.SelectedItem.ToString());
                this.mSerialSettings.StopBits = (StopBits)Enum.Parse(typeof(StopBits), this.SerialPortStopBits.SelectedItem.ToString());
                // "Enabled" means XOnXOff software handshaking, and any other item means none.
                if (this.SerialPortFlow.SelectedItem.ToString().Equals("Enabled"))
                {
                    this.mSerialSettings.FlowControl = Handshake.XOnXOff;
                }
                else
                {
                    this.mSerialSettings.FlowControl = Handshake.None;
                }

                this.mSerialSettings.SerialParity = (Parity)Enum.Parse(typeof(Parity), this.SerialPortParity.SelectedItem.ToString());
                // Without a device object, only the local settings change. Otherwise both the port
                // and the device's own settings copy get the same five values, and any exception
                // from them reaches the catch below.
                if (Main.mDt50 != null)
                {
                    Main.mDt50.port.BaudRate = this.mSerialSettings.BaudRate;
                    Main.mDt50.port.DataBits = this.mSerialSettings.DataBits;
                    Main.mDt50.port.StopBits = this.mSerialSettings.StopBits;
                    Main.mDt50.port.Parity = this.mSerialSettings.SerialParity;
                    Main.mDt50.port.Handshake = this.mSerialSettings.FlowControl;
                    Main.mDt50.SerialSettings.BaudRate = this.mSerialSettings.BaudRate;
                    Main.mDt50.SerialSettings.DataBits = this.mSerialSettings.DataBits;
                    Main.mDt50.SerialSettings.StopBits = this.mSerialSettings.StopBits;
                    Main.mDt50.SerialSettings.SerialParity = this.mSerialSettings.SerialParity;
                    Main.mDt50.SerialSettings.FlowControl = this.mSerialSettings.FlowControl;
                }

                // Reached only after every assignment has succeeded.
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to set Serial Port Settings: " + ex.Message);
            }
        }

        private void SerialPortCancel_Click(object sender, EventArgs e)
        {
            // Leaves the settings object untouched.
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The item lists set here are the only values OK can parse, and their text must match what
        /// updateInterface produces from the settings.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DT50WindowsConnector.SerialPortSetting));
            this.label6 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.SerialPortStopBits = new System.Windows.Forms.ComboBox();
            this.SerialPortBits = new System.Windows.Forms.ComboBox();
            this.SerialPortFlow = new System.Windows.Forms.ComboBox();
            this.SerialPortParity = new System.Windows.Forms.ComboBox();
            this.SerialPortBaudrate = new System.Windows.Forms.ComboBox();
            this.SerialPortOK = new System.Windows.Forms.Button();
            this.SerialPortCancel = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox1.SuspendLayout();
            base.SuspendLayout();
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(31, 127);
            this.label6.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(49, 13);
            this.label6.TabIndex = 27;
            this.label6.Text = "Stop Bits";
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(25, 23);
            this.label2.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(58, 13);
            this.label2.TabIndex = 26;
            this.label2.Text = "Baud Rate";
            this.label2.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(31, 96);
            this.label5.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(50, 13);
            this.label5.TabIndex = 25;
            this.label5.Text = "Data Bits";
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(18, 72);
            this.label4.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(65, 13);
            this.label4.TabIndex = 24;
            this.label4.Text = "Flow Control";
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(48, 47);
            this.label3.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(33, 13);
            this.label3.TabIndex = 23;
            this.label3.Text = "Parity";
            this.SerialPortStopBits.FormattingEnabled = true;
            this.SerialPortStopBits.Items.AddRange(new object[]
            {
                "One",
                "Two"
            });
            this.SerialPortStopBits.Location = new System.Drawing.Point(96, 122);
            this.SerialPortStopBits.Margin = new System.Windows.Forms.Padding(2);
            this.SerialPortStopBits.Name = "SerialPortStopBits";
            this.SerialPortStopBits.Size = new System.Drawing.Size(131, 21);
            this.SerialPortStopBits.TabIndex = 35;
            this.SerialPortBits.FormattingEnabled = true;
            this.SerialPortBits.Items.AddRange(new object[]
            {
                "7",
                "8"
            });
            this.SerialPortBits.Location = new System.Drawing.Point(96, 96);
            this.SerialPortBits.Margin = new System.Windows.Forms.Padding(2);
            this.SerialPortBits.Name = "SerialPortBits";
            this.SerialPortBits.Size = new System.Drawing.Size(131, 21);
            this.SerialPortBits.TabIndex = 34;
            this.SerialPortFlow.FormattingEnabled = true;
            this.SerialPortFlow.Items.AddRange(new object[]
            {
                "None",
                "Enabled"
            });
            this.SerialPortFlow.Location = new System.Drawing.Point(96, 70);
            this.SerialPortFlow.Margin = new System.Windows.Forms.Padding(2);
            this.SerialPortFlow.Name = "SerialPortFlow";
            this.SerialPortFlow.Size = new System.Drawing.Size(131, 21);
            this.SerialPortFlow.TabIndex = 33;
            this.SerialPortParity.FormattingEnabled = true;
            this.SerialPortParity.Items.AddRange(new object[]
            {
                "None",
                "Even",
                "Odd",
                "Mark",
                "Space"
            });
            this.SerialPortParity.Location = new System.Drawing.Point(96, 45);
            this.SerialPortParity.Margin = new System.Windows.Forms.Padding(2);
            this.SerialPortParity.Name = "SerialPortParity";
            this.SerialPortParity.Size = new System.Drawing.Size(131, 21);
            this.SerialPortParity.TabIndex = 32;
            this.SerialPortBaudrate.FormattingEnabled = true;
            this.SerialPortBaudrate.Items.AddRange(new object[]
            {
                "300",
                "600",
                "1200",
                "2400",
                "4800",
                "9600",
                "14400",
                "19200",
                "38400",
                "57600",
                "115200",
                "128000",
                "256000"
            });
            this.SerialPortBaudrate.Location = new System.Drawing.Point(96, 23);
            this.SerialPortBaudrate.Margin = new System.Windows.Forms.Padding(2);
            this.SerialPortBaudrate.Name = "SerialPortBaudrate";
            this.SerialPortBaudrate.Size = new System.Drawing.Size(131, 21);
            this.SerialPortBaudrate.TabIndex = 31;
            this.SerialPortOK.Location = new System.Drawing.Point(33, 161);
            this.SerialPortOK.Margin = new System.Windows.Forms.Padding(2);
            this.SerialPortOK.Name = "SerialPortOK";
            this.SerialPortOK.Size = new System.Drawing.Size(59, 29);
            this.SerialPortOK.TabIndex = 36;
            this.SerialPortOK.Text = "OK";
            this.SerialPortOK.UseVisualStyleBackColor = true;
            this.SerialPortOK.Click += new System.EventHandler(this.SerialPortOK_Click);
            this.SerialPortCancel.Location = new System.Drawing.Point(135, 161);
            this.SerialPortCancel.Margin = new System.Windows.Forms.Padding(2);
            this.SerialPortCancel.Name = "SerialPortCancel";
            this.SerialPortCancel.Size = new System.Drawing.Size(62, 29);
            this.SerialPortCancel.TabIndex = 37;
            this.SerialPortCancel.Text = "Cancel";
            this.SerialPortCancel.UseVisualStyleBackColor = true;
            this.SerialPortCancel.Click += new System.EventHandler(this.SerialPortCancel_Click);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.SerialPortCancel);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.SerialPortOK);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.SerialPortStopBits);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.SerialPortBits);
            this.groupBox1.Controls.Add(this.label6);
            this.groupBox1.Controls.Add(this.SerialPortFlow);
            this.groupBox1.Controls.Add(this.SerialPortBaudrate);
            this.groupBox1.Controls.Add(this.SerialPortParity);
            this.groupBox1.Location = new System.Drawing.Point(8, 8);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(2);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(2);
            this.groupBox1.Size = new System.Drawing.Size(251, 208);
            this.groupBox1.TabIndex = 38;
            this.groupBox1.TabStop = false;
            base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            base.ClientSize = new System.Drawing.Size(266, 229);
            base.Controls.Add(this.groupBox1);
            base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            base.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            base.Margin = new System.Windows.Forms.Padding(2);
            base.Name = "SerialPortSetting";
            this.Text = "Serial Port Settings";
            base.Load += new System.EventHandler(this.SerialPortSetting_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            base.ResumeLayout(false);
        }
    }
}
