/*
 * Shows a fixed-size dialog with the program's name, a one-line description and the version of the
 * running assembly. OK or Enter closes it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace ICM
{
    /// <summary>
    /// Form that names the program, shows its version and says what it does.
    /// </summary>
    public class AboutForm : Form
    {
        private Label nameLabel;
        private Label versionLabel;
        private Label descriptionLabel;
        private Button okButton;
        private IContainer components = null;

        public AboutForm()
        {
            InitializeComponent();
            versionLabel.Text = "Version " + Assembly.GetExecutingAssembly().GetName().Version;
        }

        private void okButton_Click(object sender, EventArgs e)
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

        private void InitializeComponent()
        {
            this.nameLabel = new Label();
            this.versionLabel = new Label();
            this.descriptionLabel = new Label();
            this.okButton = new Button();
            this.SuspendLayout();
            // 
            // nameLabel
            // 
            this.nameLabel.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.nameLabel.Location = new Point(12, 12);
            this.nameLabel.Name = "nameLabel";
            this.nameLabel.Size = new Size(360, 24);
            this.nameLabel.TabIndex = 0;
            this.nameLabel.Text = "Internet Connection Monitor";
            // 
            // versionLabel
            // 
            this.versionLabel.Location = new Point(12, 40);
            this.versionLabel.Name = "versionLabel";
            this.versionLabel.Size = new Size(360, 20);
            this.versionLabel.TabIndex = 1;
            // 
            // descriptionLabel
            // 
            this.descriptionLabel.Location = new Point(12, 64);
            this.descriptionLabel.Name = "descriptionLabel";
            this.descriptionLabel.Size = new Size(360, 40);
            this.descriptionLabel.TabIndex = 2;
            this.descriptionLabel.Text = "Watches the connection to a server and logs each change between up and down.";
            // 
            // okButton
            // 
            this.okButton.Location = new Point(297, 112);
            this.okButton.Name = "okButton";
            this.okButton.Size = new Size(75, 23);
            this.okButton.TabIndex = 3;
            this.okButton.Text = "OK";
            this.okButton.Click += new EventHandler(this.okButton_Click);
            // 
            // AboutForm
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(384, 147);
            this.Controls.Add(this.nameLabel);
            this.Controls.Add(this.versionLabel);
            this.Controls.Add(this.descriptionLabel);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutForm";
            this.Text = "About Internet Connection Monitor";
            this.ResumeLayout(false);
        }
    }
}
