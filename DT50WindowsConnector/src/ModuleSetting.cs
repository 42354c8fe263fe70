/*
 * Lets the user set the wireless module's serial UART parameters by sending AT commands through
 * the shared Main.mDt50 device object. On load it asks the module for its current settings. Set
 * reads five combo boxes, formats them for the connected device class and sends the result. Both
 * Set and Cancel close the dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO.Ports;
using System.Management;
using System.Windows.Forms;

namespace DT50WindowsConnector
{
    /// <summary>
    /// Dialog for the wireless module's UART settings; the AT command syntax depends on the device
    /// class.
    /// </summary>
    public class ModuleSetting : Form
    {
        private IContainer components;

        private GroupBox gbSelectDevice;

        private Label label5;

        private Label label4;

        private Label label3;

        private Label label6;

        private Label label2;

        private Button CancelSetting;

        /// <summary>
        /// Public, unlike the other controls, so code outside the dialog can read or set these
        /// selections.
        /// </summary>
        public ComboBox BlueToothStopBits;

        public ComboBox BlueToothDataBits;

        public ComboBox BlueToothFlow;

        public ComboBox BlueToothParity;

        public ComboBox BlueToothBaudrate;

        private Button SetParameter;

        private Button BlutoothDefualt;

        public ModuleSetting()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Queries the module's current settings on open; any other device class sends nothing.
        /// </summary>
        private void ModulerSetting_Load(object sender, EventArgs e)
        {
            if (Main.mDt50.DeviceClass.Equals(FenreTra.DT50Device.DT50DeviceClass.DT50B))
            {
                Main.mDt50.SendAtCommandAsync("AT*AMRS?\r", 0, FenreTra.DT50Device.DT50_DEFAULT_ATMODE_RESPONSE_TIMEOUT_MS);
            }
            else if (Main.mDt50.DeviceClass.Equals(FenreTra.DT50Device.DT50DeviceClass.DT50M))
            {
                Main.mDt50.SendAtCommandAsync("AT+UMRS?\r", 0, FenreTra.DT50Device.DT50_DEFAULT_ATMODE_RESPONSE_TIMEOUT_MS);
            }
        }

        private void SetParameter_Click(object sender, EventArgs e)
        {
            if (Main.mDt50.DeviceClass.Equals(FenreTra.DT50Device.DT50DeviceClass.DT50B))
            {
                // Each field is its 1-based list position, so reordering items changes the codes,
                // and no selection sends 0. For example, 9600, 8, 1, None and CTS/RTS give
                // "AT*AMRS=5,1,1,1,1,1,0,\r".
                string cmd = "AT*AMRS=";
                // The combo boxes use the default DropDown style, so a typed value that matches no
                // item leaves SelectedIndex at -1 and this field becomes 0.
                cmd = cmd + (BlueToothBaudrate.SelectedIndex + 1) + ",";
                cmd = cmd + (BlueToothDataBits.SelectedIndex + 1) + ",";
                cmd = cmd + (BlueToothStopBits.SelectedIndex + 1) + ",";
                cmd = cmd + (BlueToothParity.SelectedIndex + 1) + ",";
                cmd = cmd + (BlueToothFlow.SelectedIndex + 1) + ",";
                // These two trailing fields are constants and do not depend on any selection.
                cmd += "1,";
                cmd += "0,\r";
                // The dialog closes without waiting for the module's reply.
                Main.mDt50.SendAtCommandAsync(cmd, 0, FenreTra.DT50Device.DT50_DEFAULT_ATMODE_RESPONSE_TIMEOUT_MS);
                Close();
            }
            else if (Main.mDt50.DeviceClass.Equals(FenreTra.DT50Device.DT50DeviceClass.DT50M))
            {
                // Baud rate and data bits are sent as their text and the rest as 1-based
                // positions, in a different field order. For example, 115200, CTS/RTS, 8, 1 and
                // None give "AT+UMRS=115200,1,8,1,1,1\r".
                string cmd = "AT+UMRS=";
                // Text is sent as typed, so a value outside the list goes to the module as is, and
                // an empty box gives an empty field, as in "AT+UMRS=,1,...".
                cmd = cmd + BlueToothBaudrate.Text + ",";
                // Flow codes are 1 for CTS/RTS and 2 for None, following the list order.
                cmd = cmd + (BlueToothFlow.SelectedIndex + 1) + ",";
                cmd = cmd + BlueToothDataBits.Text + ",";
                cmd = cmd + (BlueToothStopBits.SelectedIndex + 1) + ",";
                cmd = cmd + (BlueToothParity.SelectedIndex + 1) + ",";
                cmd += "1\r";
                Main.mDt50.SendAtCommandAsync(cmd, 0, FenreTra.DT50Device.DT50_DEFAULT_ATMODE_RESPONSE_TIMEOUT_MS);
                Close();
            }
        }

        private void CancelSetting_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// InitializeComponent never assigns components, so it stays null here, and the child
        /// controls are disposed through the base Form's control collection.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Item order here fixes the codes SetParameter_Click sends. For example, parity None, Even
        /// and Odd become 1, 2 and 3, and data bits 8, 7, 6 and 5 become 1 to 4.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DT50WindowsConnector.ModuleSetting));
            this.gbSelectDevice = new System.Windows.Forms.GroupBox();
            this.BlutoothDefualt = new System.Windows.Forms.Button();
            this.BlueToothStopBits = new System.Windows.Forms.ComboBox();
            this.CancelSetting = new System.Windows.Forms.Button();
            this.SetParameter = new System.Windows.Forms.Button();
            this.BlueToothDataBits = new System.Windows.Forms.ComboBox();
            this.BlueToothFlow = new System.Windows.Forms.ComboBox();
            this.BlueToothParity = new System.Windows.Forms.ComboBox();
            this.BlueToothBaudrate = new System.Windows.Forms.ComboBox();
            this.label6 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.gbSelectDevice.SuspendLayout();
            base.SuspendLayout();
            this.gbSelectDevice.Controls.Add(this.BlutoothDefualt);
            this.gbSelectDevice.Controls.Add(this.BlueToothStopBits);
            this.gbSelectDevice.Controls.Add(this.CancelSetting);
            this.gbSelectDevice.Controls.Add(this.SetParameter);
            this.gbSelectDevice.Controls.Add(this.BlueToothDataBits);
            this.gbSelectDevice.Controls.Add(this.BlueToothFlow);
            this.gbSelectDevice.Controls.Add(this.BlueToothParity);
            this.gbSelectDevice.Controls.Add(this.BlueToothBaudrate);
            this.gbSelectDevice.Controls.Add(this.label6);
            this.gbSelectDevice.Controls.Add(this.label2);
            this.gbSelectDevice.Controls.Add(this.label5);
            this.gbSelectDevice.Controls.Add(this.label4);
            this.gbSelectDevice.Controls.Add(this.label3);
            this.gbSelectDevice.Location = new System.Drawing.Point(24, 8);
            this.gbSelectDevice.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.gbSelectDevice.Name = "gbSelectDevice";
            this.gbSelectDevice.Padding = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.gbSelectDevice.Size = new System.Drawing.Size(291, 222);
            this.gbSelectDevice.TabIndex = 15;
            this.gbSelectDevice.TabStop = false;
            this.BlutoothDefualt.Location = new System.Drawing.Point(192, 167);
            this.BlutoothDefualt.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.BlutoothDefualt.Name = "BlutoothDefualt";
            this.BlutoothDefualt.Size = new System.Drawing.Size(72, 25);
            this.BlutoothDefualt.TabIndex = 19;
            this.BlutoothDefualt.Text = "Defaults";
            this.BlutoothDefualt.UseVisualStyleBackColor = true;
            this.BlueToothStopBits.FormattingEnabled = true;
            this.BlueToothStopBits.Items.AddRange(new object[]
            {
                "1",
                "2"
            });
            this.BlueToothStopBits.Location = new System.Drawing.Point(117, 123);
            this.BlueToothStopBits.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.BlueToothStopBits.Name = "BlueToothStopBits";
            this.BlueToothStopBits.Size = new System.Drawing.Size(131, 21);
            this.BlueToothStopBits.TabIndex = 30;
            this.CancelSetting.Location = new System.Drawing.Point(105, 167);
            this.CancelSetting.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.CancelSetting.Name = "CancelSetting";
            this.CancelSetting.Size = new System.Drawing.Size(75, 25);
            this.CancelSetting.TabIndex = 17;
            this.CancelSetting.Text = "Cancel";
            this.CancelSetting.UseVisualStyleBackColor = true;
            this.CancelSetting.Click += new System.EventHandler(this.CancelSetting_Click);
            this.SetParameter.Location = new System.Drawing.Point(20, 167);
            this.SetParameter.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.SetParameter.Name = "SetParameter";
            this.SetParameter.Size = new System.Drawing.Size(75, 25);
            this.SetParameter.TabIndex = 18;
            this.SetParameter.Text = "Set";
            this.SetParameter.UseVisualStyleBackColor = true;
            this.SetParameter.Click += new System.EventHandler(this.SetParameter_Click);
            this.BlueToothDataBits.FormattingEnabled = true;
            this.BlueToothDataBits.Items.AddRange(new object[]
            {
                "8",
                "7",
                "6",
                "5"
            });
            this.BlueToothDataBits.Location = new System.Drawing.Point(117, 101);
            this.BlueToothDataBits.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.BlueToothDataBits.Name = "BlueToothDataBits";
            this.BlueToothDataBits.Size = new System.Drawing.Size(131, 21);
            this.BlueToothDataBits.TabIndex = 29;
            this.BlueToothFlow.FormattingEnabled = true;
            this.BlueToothFlow.Items.AddRange(new object[]
            {
                "CTS/RTS",
                "None"
            });
            this.BlueToothFlow.Location = new System.Drawing.Point(117, 79);
            this.BlueToothFlow.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.BlueToothFlow.Name = "BlueToothFlow";
            this.BlueToothFlow.Size = new System.Drawing.Size(131, 21);
            this.BlueToothFlow.TabIndex = 28;
            this.BlueToothParity.FormattingEnabled = true;
            this.BlueToothParity.Items.AddRange(new object[]
            {
                "None",
                "Even",
                "Odd"
            });
            this.BlueToothParity.Location = new System.Drawing.Point(117, 57);
            this.BlueToothParity.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.BlueToothParity.Name = "BlueToothParity";
            this.BlueToothParity.Size = new System.Drawing.Size(131, 21);
            this.BlueToothParity.TabIndex = 27;
            this.BlueToothBaudrate.FormattingEnabled = true;
            this.BlueToothBaudrate.Items.AddRange(new object[]
            {
                "300",
                "1200",
                "2400",
                "4800",
                "9600",
                "19200",
                "38400",
                "57600",
                "115200",
                "460800",
                "921600"
            });
            this.BlueToothBaudrate.Location = new System.Drawing.Point(117, 34);
            this.BlueToothBaudrate.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.BlueToothBaudrate.Name = "BlueToothBaudrate";
            this.BlueToothBaudrate.Size = new System.Drawing.Size(131, 21);
            this.BlueToothBaudrate.TabIndex = 26;
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(45, 125);
            this.label6.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(49, 13);
            this.label6.TabIndex = 22;
            this.label6.Text = "Stop Bits";
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(40, 40);
            this.label2.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(58, 13);
            this.label2.TabIndex = 21;
            this.label2.Text = "Baud Rate";
            this.label2.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(45, 101);
            this.label5.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(50, 13);
            this.label5.TabIndex = 20;
            this.label5.Text = "Data Bits";
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(33, 81);
            this.label4.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(65, 13);
            this.label4.TabIndex = 19;
            this.label4.Text = "Flow Control";
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(63, 58);
            this.label3.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(33, 13);
            this.label3.TabIndex = 18;
            this.label3.Text = "Parity";
            base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            base.ClientSize = new System.Drawing.Size(333, 249);
            base.Controls.Add(this.gbSelectDevice);
            base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            base.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            base.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            base.Name = "ModuleSetting";
            this.Text = "DT50 Module Settings";
            base.Load += new System.EventHandler(this.ModulerSetting_Load);
            this.gbSelectDevice.ResumeLayout(false);
            this.gbSelectDevice.PerformLayout();
            base.ResumeLayout(false);
        }
    }
}
