/*
 * Shows the connection log files from the directory in the "logfiledir" registry setting, one file
 * per list entry, and renders the selected one in a read-only pane. Files whose name ends in "log"
 * are parsed as comma-separated lines of date, time, UP/DOWN state and filetime ticks. A date
 * header appears when the day changes, each state change is listed with its time, and each UP also
 * shows how long the connection was down. Outages shorter than the "entryhidetime" setting are
 * hidden by looking back from an UP line and ahead from a DOWN line. Other files are shown raw,
 * and the menus can save the shown text, open the raw file in Notepad, or open other forms.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;

namespace ICM
{
    public class LogViewer : Form
    {
        private MenuStrip menuStrip1;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripMenuItem exitToolStripMenuItem;
        private ToolStripMenuItem helpToolStripMenuItem;
        private ToolStripMenuItem aboutToolStripMenuItem;
        /// <summary>
        /// Holds bare file names only, so handlers rebuild the full path from the directory
        /// setting.
        /// </summary>
        private ListBox listBox1;
        private SplitContainer splitContainer1;
        /// <summary>
        /// Read-only pane; its text is what Save writes, so a saved file holds the parsed view and
        /// not the raw log.
        /// </summary>
        private RichTextBox filecontents;
        private ToolStripMenuItem saveLogfileAsToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem openLogInNotepadToolStripMenuItem;
        private ToolStripMenuItem optionsToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator2;
        private IContainer components = null;

        public LogViewer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Keeps only the text after the last directory separator, so a path with no separator
        /// comes back unchanged.
        /// </summary>
        private string getfilename(string fullfilename)
        {
            string[] parts = fullfilename.Split(Path.DirectorySeparatorChar);

            return parts[parts.Length - 1];
        }

        /// <summary>
        /// Adds names in the order Directory.GetFiles returns them and selects the last one, which
        /// raises SelectedIndexChanged and shows that file at once. Any failure shows the directory
        /// path instead, so the user can open the logs by hand.
        /// </summary>
        private void LogViewer_Load(object sender, EventArgs e)
        {
            try
            {

                string[] files = Directory.GetFiles(Program.get_value("logfiledir"));

                foreach (string file in files)
                {
                    listBox1.Items.Add(getfilename(file));
                }

                if (listBox1.Items.Count > 0)
                    listBox1.SelectedIndex = (listBox1.Items.Count - 1);
            }
            catch (Exception)
            {
                MessageBox.Show("An error occurred.  To manually view the logs, go to:\n\n" + Program.get_value("logfiledir"));
            }
        }

        /// <summary>
        /// Returns the text after the last dot of the full path; a path with no dot comes back
        /// whole.
        /// </summary>
        private string get_extension(string filename)
        {
            string[] parts = filename.Split('.');

            return parts[parts.Length - 1];
        }

        /// <summary>
        /// Runs on every selection change, including the one made by LogViewer_Load, and rebuilds
        /// the pane from scratch each time.
        /// </summary>
        private void listBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            filecontents.Text = "";


            string fname = Program.get_value("logfiledir") + "\\" + listBox1.Text;

            if (get_extension(fname) != "log")
            {
                filecontents.Text = File.ReadAllText(fname);
            }
            else
            {
                // In seconds, the unit the outage length is reduced to below; 15 stays when the
                // setting can't be parsed.
                decimal graceperiod = 15;

                try
                {
                    graceperiod = Decimal.Parse(Program.get_value("entryhidetime"));
                }
                catch (Exception)
                {
                    graceperiod = 15;
                }


                // With CRLF line ends a "\r" stays on the last field, which long.Parse's default
                // style accepts as trailing white space.
                string[] lines = File.ReadAllText(fname).Split('\n');

                for (int x = 0; x < lines.Length; x++)
                {
                    // Skips blank lines, such as the one after the final newline.
                    if (lines[x] == "")
                        continue;

                    string[] current = lines[x].Split(',');

                    // At x = 0, lines[-1] throws and these placeholders stay, so the first line
                    // differs from them in every field and always gets a header.
                    string[] previous = new string[4] { "xxx", "xxx", "xxx", "xxx" };
                    try
                    {
                        previous = lines[x - 1].Split(',');
                    }
                    catch (IndexOutOfRangeException)
                    {
                    }

                    // Example: a line dated "3 March 2014" after one dated "2 March 2014" starts a
                    // new header block.
                    if (current[0] != previous[0])
                        filecontents.AppendText("\n\n" + current[0] + "\n------------------------------------------------------------------\n");

                    // Repeated lines with the same state, such as DOWN after DOWN, are shown only
                    // once.
                    if (current[2] != previous[2])
                    {
                        // An UP line that starts the file has no DOWN before it to measure from,
                        // so it shows without a Time Down.
                        if (current[2].ToLower() == "up" && x > 0)
                        {
                            // Example: DOWN at tick T and UP at T + 120,000,000 gives 12 s; with a
                            // 15 s grace period that UP is skipped. Integer division truncates.
                            long diff = (long.Parse(current[3]) - long.Parse(previous[3])) / TimeSpan.TicksPerSecond; // convert to seconds

                            // A short outage hides both its DOWN line (below) and this UP line.
                            if (diff < graceperiod)
                                continue; // skip this line
                        }
                        else if (x + 1 < lines.Length)
                        {
                            // At a DOWN line the UP line after it tells whether the outage is short.
                            string[] next = lines[x + 1].Split(',');
                            // next.Length > 3 keeps a blank or short next line from being read; a
                            // DOWN with no following UP is always shown.
                            if (next.Length > 3 && next[2].ToLower() == "up" && (long.Parse(next[3]) - long.Parse(current[3])) / TimeSpan.TicksPerSecond < graceperiod)
                                continue;
                        }
                        // current[1] is the time-of-day field written by the logger.
                        filecontents.AppendText(current[1] + "\t\tConnection " + current[2] + "\n");

                        if (current[2].ToLower() == "up" && x > 0)
                        {
                            // The gap is measured from the line just before, which is the matching
                            // DOWN when states alternate.
                            filecontents.AppendText( "\tTime Down: " + humanreadable(long.Parse(current[3]) - long.Parse(previous[3])) + "\n\n" );
                        }
                    }
                }
                

                filecontents.ScrollToCaret();
                // Trim drops the leading "\n\n" of the first header and any trailing blank lines.
                filecontents.Text = filecontents.Text.Trim();
            }
        }

        /// <summary>
        /// Takes filetime ticks (100 ns each); e.g. 37,230,000,000 ticks is 3723 s, shown as
        /// "1 hours, 2 minutes, 3 seconds".
        /// </summary>
        private string humanreadable(long ticks)
        {
            double duration = Math.Floor(ticks / (double)TimeSpan.TicksPerSecond);


            double hours = Math.Floor(duration / 3600);
            
            duration = duration - (hours*3600);
            
            double minutes = Math.Floor(duration / 60);
            
            duration = duration - (minutes*60);



            // Hours aren't folded into days, so a two-day outage shows as "48 hours, 0 minutes, 0
            // seconds".
            return hours.ToString() + " hours, " + minutes.ToString() + " minutes, " + duration.ToString() + " seconds";
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Form ab = new AboutForm();
            ab.Show();
        }

        /// <summary>
        /// Writes the parsed pane text; any failure, including an unwritable path, ends in one
        /// error message.
        /// </summary>
        private void saveLogfileAsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string fname = "";

            try
            {
                SaveFileDialog sd = new SaveFileDialog();
                sd.InitialDirectory = System.Environment.GetEnvironmentVariable("USERPROFILE") + "\\Desktop";
                sd.OverwritePrompt = true;
                sd.Title = "Select Location to Save Log...";
                sd.ValidateNames = true;
                sd.CheckPathExists = true;

                try
                {
                    // Example: "March 2014.log" suggests "March 2014.txt"; only the text before
                    // the first dot is kept.
                    string[] parts = listBox1.Text.Split('.');
                    sd.FileName = parts[0] + ".txt";
                }
                catch (IndexOutOfRangeException)
                {
                    sd.FileName = "ICM Log.txt";
                }
                // Cancelling returns without writing anything.
                if (sd.ShowDialog() != DialogResult.OK)
                    return;

                fname = sd.FileName;


                File.WriteAllText(fname, filecontents.Text);
            }
            catch (Exception)
            {
                MessageBox.Show("An error occurred while saving the log.");
            }
        }

        private void openLogInNotepadToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The path is quoted so spaces in the directory or in names like "March 2014.log" stay
            // one argument.
            Process.Start("notepad.exe", "\"" + Program.get_value("logfiledir") + "\\" + listBox1.Text + "\"");
        }

        private void optionsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Form op = new OptionsForm();
            op.Show();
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
        /// Builds the menu and a split view with the file list on the left and the text pane on the
        /// right, and wires the click, selection and Load handlers used above.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(LogViewer));
            this.menuStrip1 = new MenuStrip();
            this.fileToolStripMenuItem = new ToolStripMenuItem();
            this.optionsToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripSeparator2 = new ToolStripSeparator();
            this.saveLogfileAsToolStripMenuItem = new ToolStripMenuItem();
            this.openLogInNotepadToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripSeparator1 = new ToolStripSeparator();
            this.exitToolStripMenuItem = new ToolStripMenuItem();
            this.helpToolStripMenuItem = new ToolStripMenuItem();
            this.aboutToolStripMenuItem = new ToolStripMenuItem();
            this.listBox1 = new ListBox();
            this.splitContainer1 = new SplitContainer();
            this.filecontents = new RichTextBox();
            this.menuStrip1.SuspendLayout();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.helpToolStripMenuItem});
            this.menuStrip1.Location = new Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new Size(795, 24);
            this.menuStrip1.TabIndex = 0;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.optionsToolStripMenuItem,
            this.toolStripSeparator2,
            this.saveLogfileAsToolStripMenuItem,
            this.openLogInNotepadToolStripMenuItem,
            this.toolStripSeparator1,
            this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new Size(37, 20);
            this.fileToolStripMenuItem.Text = "File";
            // 
            // optionsToolStripMenuItem
            // 
            this.optionsToolStripMenuItem.Name = "optionsToolStripMenuItem";
            this.optionsToolStripMenuItem.Size = new Size(217, 22);
            this.optionsToolStripMenuItem.Text = "Options";
            this.optionsToolStripMenuItem.Click += new EventHandler(this.optionsToolStripMenuItem_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new Size(214, 6);
            // 
            // saveLogfileAsToolStripMenuItem
            // 
            this.saveLogfileAsToolStripMenuItem.Name = "saveLogfileAsToolStripMenuItem";
            this.saveLogfileAsToolStripMenuItem.Size = new Size(217, 22);
            this.saveLogfileAsToolStripMenuItem.Text = "Save Parsed Logfile As...";
            this.saveLogfileAsToolStripMenuItem.Click += new EventHandler(this.saveLogfileAsToolStripMenuItem_Click);
            // 
            // openLogInNotepadToolStripMenuItem
            // 
            this.openLogInNotepadToolStripMenuItem.Name = "openLogInNotepadToolStripMenuItem";
            this.openLogInNotepadToolStripMenuItem.Size = new Size(217, 22);
            this.openLogInNotepadToolStripMenuItem.Text = "Open RAW Log in Notepad";
            this.openLogInNotepadToolStripMenuItem.Click += new EventHandler(this.openLogInNotepadToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new Size(214, 6);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new Size(217, 22);
            this.exitToolStripMenuItem.Text = "Exit LogViewer";
            this.exitToolStripMenuItem.Click += new EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.aboutToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new Size(44, 20);
            this.helpToolStripMenuItem.Text = "Help";
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new Size(107, 22);
            this.aboutToolStripMenuItem.Text = "About";
            this.aboutToolStripMenuItem.Click += new EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // listBox1
            // 
            this.listBox1.Dock = DockStyle.Fill;
            this.listBox1.FormattingEnabled = true;
            this.listBox1.Location = new Point(0, 0);
            this.listBox1.Name = "listBox1";
            this.listBox1.Size = new Size(153, 485);
            this.listBox1.TabIndex = 1;
            this.listBox1.SelectedIndexChanged += new EventHandler(this.listBox1_SelectedIndexChanged);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = DockStyle.Fill;
            this.splitContainer1.Location = new Point(0, 24);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.listBox1);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.filecontents);
            this.splitContainer1.Size = new Size(795, 486);
            this.splitContainer1.SplitterDistance = 153;
            this.splitContainer1.TabIndex = 2;
            // 
            // filecontents
            // 
            this.filecontents.BackColor = SystemColors.ControlLightLight;
            this.filecontents.Dock = DockStyle.Fill;
            this.filecontents.Font = new Font("Courier New", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.filecontents.Location = new Point(0, 0);
            this.filecontents.Name = "filecontents";
            this.filecontents.ReadOnly = true;
            this.filecontents.Size = new Size(638, 486);
            this.filecontents.TabIndex = 0;
            this.filecontents.Text = "";
            // 
            // LogViewer
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(795, 510);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.menuStrip1);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "LogViewer";
            this.Text = "LogViewer";
            this.WindowState = FormWindowState.Maximized;
            this.Load += new EventHandler(this.LogViewer_Load);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
