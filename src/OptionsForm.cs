/*
 * Lets the user edit the stored settings through Program.get_value and Program.set_value. On load
 * each control is filled from its stored string: numbers are clamped to the control's range, and a
 * missing or unparsable number leaves the designer default. Save writes all six values back as
 * strings and then closes the form. Cancel, Escape or closing the window writes nothing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ICM
{
    /// <summary>
    /// Form that shows the settings the program reads from HKLM\SOFTWARE\ICM and saves them back.
    /// installdir and last are left out: the installer and poll own them.
    /// </summary>
    public class OptionsForm : Form
    {
        private Label serverLabel;
        private TextBox server;
        private Label portLabel;
        private NumericUpDown port;
        private Label sleepLabel;
        private NumericUpDown sleep;
        private Label logfiledirLabel;
        private TextBox logfiledir;
        private Button browseButton;
        private CheckBox showtooltips;
        private Label entryhidetimeLabel;
        private NumericUpDown entryhidetime;
        private Button saveButton;
        private Button cancelButton;
        private IContainer components = null;

        public OptionsForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows a stored number, kept within the field's range; a missing or non-numeric value
        /// leaves the field's default.
        /// </summary>
        private void show_number(NumericUpDown field, string key)
        {
            decimal value;
            // A stored port of "70000" parses and is shown as 65535, the Maximum. An empty or
            // non-numeric string fails TryParse, so the port stays at 80.
            if (Decimal.TryParse(Program.get_value(key), out value))
                field.Value = Math.Max(field.Minimum, Math.Min(field.Maximum, value));
        }

        private void OptionsForm_Load(object sender, EventArgs e)
        {
            server.Text = Program.get_value("server");
            show_number(port, "port");
            show_number(sleep, "sleep");
            logfiledir.Text = Program.get_value("logfiledir");
            // Any value other than exactly "1", including a missing one, leaves the box unchecked.
            showtooltips.Checked = Program.get_value("showtooltips") == "1";
            show_number(entryhidetime, "entryhidetime");
        }

        private void browseButton_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog fd = new FolderBrowserDialog();
            // The dialog opens at whatever directory is currently typed, which may not be saved
            // yet.
            fd.SelectedPath = logfiledir.Text;

            // Cancelling the dialog leaves the text box unchanged.
            if (fd.ShowDialog() == DialogResult.OK)
                logfiledir.Text = fd.SelectedPath;
        }

        private void saveButton_Click(object sender, EventArgs e)
        {
            Program.set_value("server", server.Text);
            // Each number is stored as its decimal ToString, so 8081 becomes "8081". show_number
            // later reads it back with TryParse.
            Program.set_value("port", port.Value.ToString());
            Program.set_value("sleep", sleep.Value.ToString());
            Program.set_value("logfiledir", logfiledir.Text);
            Program.set_value("showtooltips", showtooltips.Checked ? "1" : "0");
            Program.set_value("entryhidetime", entryhidetime.Value.ToString());
            // Empty server or logfiledir text is stored as an empty string.
            this.Close();
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The ranges set here bound show_number: port runs 1 to 65535 (default 80), sleep 1 to
        /// 86400 (default 30), and entryhidetime 0 to 86400 (default 15).
        /// </summary>
        private void InitializeComponent()
        {
            this.serverLabel = new Label();
            this.server = new TextBox();
            this.portLabel = new Label();
            this.port = new NumericUpDown();
            this.sleepLabel = new Label();
            this.sleep = new NumericUpDown();
            this.logfiledirLabel = new Label();
            this.logfiledir = new TextBox();
            this.browseButton = new Button();
            this.showtooltips = new CheckBox();
            this.entryhidetimeLabel = new Label();
            this.entryhidetime = new NumericUpDown();
            this.saveButton = new Button();
            this.cancelButton = new Button();
            ((ISupportInitialize)(this.port)).BeginInit();
            ((ISupportInitialize)(this.sleep)).BeginInit();
            ((ISupportInitialize)(this.entryhidetime)).BeginInit();
            this.SuspendLayout();
            // 
            // serverLabel
            // 
            this.serverLabel.Location = new Point(12, 15);
            this.serverLabel.Name = "serverLabel";
            this.serverLabel.Size = new Size(190, 20);
            this.serverLabel.Text = "Server:";
            // 
            // server
            // 
            this.server.Location = new Point(208, 12);
            this.server.Name = "server";
            this.server.Size = new Size(260, 20);
            this.server.TabIndex = 0;
            // 
            // portLabel
            // 
            this.portLabel.Location = new Point(12, 43);
            this.portLabel.Name = "portLabel";
            this.portLabel.Size = new Size(190, 20);
            this.portLabel.Text = "Port:";
            // 
            // port
            // 
            this.port.Location = new Point(208, 40);
            this.port.Maximum = new decimal(65535);
            this.port.Minimum = new decimal(1);
            this.port.Name = "port";
            this.port.Size = new Size(80, 20);
            this.port.TabIndex = 1;
            this.port.Value = new decimal(80);
            // 
            // sleepLabel
            // 
            this.sleepLabel.Location = new Point(12, 71);
            this.sleepLabel.Name = "sleepLabel";
            this.sleepLabel.Size = new Size(190, 20);
            this.sleepLabel.Text = "Seconds between polls:";
            // 
            // sleep
            // 
            this.sleep.Location = new Point(208, 68);
            this.sleep.Maximum = new decimal(86400);
            this.sleep.Minimum = new decimal(1);
            this.sleep.Name = "sleep";
            this.sleep.Size = new Size(80, 20);
            this.sleep.TabIndex = 2;
            this.sleep.Value = new decimal(30);
            // 
            // logfiledirLabel
            // 
            this.logfiledirLabel.Location = new Point(12, 99);
            this.logfiledirLabel.Name = "logfiledirLabel";
            this.logfiledirLabel.Size = new Size(190, 20);
            this.logfiledirLabel.Text = "Logfile directory:";
            // 
            // logfiledir
            // 
            this.logfiledir.Location = new Point(208, 96);
            this.logfiledir.Name = "logfiledir";
            this.logfiledir.Size = new Size(179, 20);
            this.logfiledir.TabIndex = 3;
            // 
            // browseButton
            // 
            this.browseButton.Location = new Point(393, 94);
            this.browseButton.Name = "browseButton";
            this.browseButton.Size = new Size(75, 23);
            this.browseButton.TabIndex = 4;
            this.browseButton.Text = "Browse...";
            this.browseButton.Click += new EventHandler(this.browseButton_Click);
            // 
            // showtooltips
            // 
            this.showtooltips.Location = new Point(12, 124);
            this.showtooltips.Name = "showtooltips";
            this.showtooltips.Size = new Size(456, 20);
            this.showtooltips.TabIndex = 5;
            this.showtooltips.Text = "Show a notice on each change between up and down";
            // 
            // entryhidetimeLabel
            // 
            this.entryhidetimeLabel.Location = new Point(12, 155);
            this.entryhidetimeLabel.Name = "entryhidetimeLabel";
            this.entryhidetimeLabel.Size = new Size(190, 20);
            this.entryhidetimeLabel.Text = "Hide outages shorter than (s):";
            // 
            // entryhidetime
            // 
            this.entryhidetime.Location = new Point(208, 152);
            this.entryhidetime.Maximum = new decimal(86400);
            this.entryhidetime.Name = "entryhidetime";
            this.entryhidetime.Size = new Size(80, 20);
            this.entryhidetime.TabIndex = 6;
            this.entryhidetime.Value = new decimal(15);
            // 
            // saveButton
            // 
            this.saveButton.Location = new Point(312, 188);
            this.saveButton.Name = "saveButton";
            this.saveButton.Size = new Size(75, 23);
            this.saveButton.TabIndex = 7;
            this.saveButton.Text = "Save";
            this.saveButton.Click += new EventHandler(this.saveButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Location = new Point(393, 188);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new Size(75, 23);
            this.cancelButton.TabIndex = 8;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.Click += new EventHandler(this.cancelButton_Click);
            // 
            // OptionsForm
            // 
            this.AcceptButton = this.saveButton;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new Size(480, 223);
            this.Controls.Add(this.serverLabel);
            this.Controls.Add(this.server);
            this.Controls.Add(this.portLabel);
            this.Controls.Add(this.port);
            this.Controls.Add(this.sleepLabel);
            this.Controls.Add(this.sleep);
            this.Controls.Add(this.logfiledirLabel);
            this.Controls.Add(this.logfiledir);
            this.Controls.Add(this.browseButton);
            this.Controls.Add(this.showtooltips);
            this.Controls.Add(this.entryhidetimeLabel);
            this.Controls.Add(this.entryhidetime);
            this.Controls.Add(this.saveButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OptionsForm";
            this.Text = "ICM Options";
            this.Load += new EventHandler(this.OptionsForm_Load);
            ((ISupportInitialize)(this.port)).EndInit();
            ((ISupportInitialize)(this.sleep)).EndInit();
            ((ISupportInitialize)(this.entryhidetime)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
