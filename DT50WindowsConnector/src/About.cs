using System;
using System.Windows.Forms;

namespace DT50WindowsConnector
{
    /// <summary>
    /// The About dialog: the program's name and version, and an OK button that closes it.
    /// </summary>
    public class About : Form
    {
        private Label lName;

        private Label lVersion;

        private Button bOK;

        public About()
        {
            InitializeComponent();
        }

        private void bOK_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Sets the version label from the assembly at run time, so it follows each build;
        /// AcceptButton lets Enter close the dialog too.
        /// </summary>
        private void InitializeComponent()
        {
            this.lName = new System.Windows.Forms.Label();
            this.lVersion = new System.Windows.Forms.Label();
            this.bOK = new System.Windows.Forms.Button();
            base.SuspendLayout();
            this.lName.AutoSize = true;
            this.lName.Location = new System.Drawing.Point(24, 20);
            this.lName.Name = "lName";
            this.lName.Text = "DT50 Bluetooth Console";
            this.lVersion.AutoSize = true;
            this.lVersion.Location = new System.Drawing.Point(24, 44);
            this.lVersion.Name = "lVersion";
            this.lVersion.Text = "Version " + typeof(About).Assembly.GetName().Version;
            this.bOK.Location = new System.Drawing.Point(96, 76);
            this.bOK.Name = "bOK";
            this.bOK.Size = new System.Drawing.Size(75, 25);
            this.bOK.Text = "OK";
            this.bOK.UseVisualStyleBackColor = true;
            this.bOK.Click += new System.EventHandler(this.bOK_Click);
            base.AcceptButton = this.bOK;
            base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            base.ClientSize = new System.Drawing.Size(266, 116);
            base.Controls.Add(this.lName);
            base.Controls.Add(this.lVersion);
            base.Controls.Add(this.bOK);
            base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "About";
            this.Text = "About DT50 Bluetooth Console";
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
