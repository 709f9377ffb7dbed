/*
 * Monitors an internet connection from the system tray by opening a TCP connection to a configured
 * server and port on a timer. Every setting and the last known state are string values under
 * HKLM\SOFTWARE\ICM, read by get_value and written by set_value. Main makes sure a log directory
 * exists, sets the tray icon from the stored state, builds the tray menu and starts the timer,
 * whose Elapsed handler calls poll. poll acts only on a change: a success after a stored "down",
 * or a failure after a stored "up", stores the new state, appends a line to that month's log and
 * may show a balloon tip. It then refreshes the tray text and icon.
 */
using System;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Timers;
using Microsoft.Win32;
using System.IO;
using System.Drawing;

namespace ICM
{
    internal static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()

        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

           
            // BeginInit and EndInit bracket the timer's setup so its properties are applied
            // together.
            theTimer.BeginInit();
            theTimer.Elapsed += new ElapsedEventHandler(theTimer_Elapsed);
            theTimer.AutoReset = true;
            // Elapsed runs on this (the UI) thread through a control made here, since poll
            // updates the tray icon.
            Control uithread = new Control();
            uithread.CreateControl();
            theTimer.SynchronizingObject = uithread;
            theTimer.EndInit();


            // When the setting can't be read, get_value returns "ERROR!!!", which is no directory,
            // so the folder prompt also covers a missing setting.
            if (!Directory.Exists(get_value("logfiledir")))
            {
                MessageBox.Show("ERROR: A valid logfile directory was not found.  You must select one now.");

                try
                {
                    FolderBrowserDialog fd = new FolderBrowserDialog();
                    fd.ShowDialog();

                    // A cancelled dialog leaves SelectedPath empty, which doesn't exist, so the
                    // program exits.
                    if (Directory.Exists(fd.SelectedPath))
                        set_value("logfiledir", fd.SelectedPath);
                    else
                    {
                        MessageBox.Show("A valid directory was not entered. Internet Connection Monitor will now exit.");
                        Environment.Exit(1);
                        Application.Exit();
                    }

                }
                catch (Exception)
                {
                    MessageBox.Show("A valid directory was not entered. Internet Connection Monitor will now exit.");
                    Environment.Exit(1);
                    Application.Exit();
                }
            }



            try 
            {
                // Any stored state other than "up" in any letter case gives the down icon.
                string iconfilename = "internet_down.ico";

                if (get_value("last").ToLower() == "up")
                    iconfilename = "internet_up.ico";

                try
                {
                    // Icons are loaded from the "installdir" setting; without them the program
                    // can't run.
                    trayicon.Icon = new Icon(get_value("installdir") + "\\" + iconfilename);
                }
                catch (Exception)
                {
                    MessageBox.Show("Could not find program icons.  Please reinstall ICM to fix this problem.");
                    Environment.Exit(1);
                    Application.Exit();
                }

                Application.EnableVisualStyles();

                MenuItem[] mitems = new MenuItem[4];

                mitems[0] = new MenuItem("About");
                mitems[0].Click += new EventHandler(show_about);

                mitems[1] = new MenuItem("Options");
                mitems[1].Click += new EventHandler(show_administration);

                mitems[2] = new MenuItem("View Logfile(s)");
                mitems[2].Click += new EventHandler(show_logfile_viewer);

                mitems[3] = new MenuItem("Exit");
                mitems[3].Click += new EventHandler(stop_icm);

                trayicon.ContextMenu = new ContextMenu(mitems);
                trayicon.Text = "Internet Connection Monitor\nConnection Status: " + get_value("last");
                trayicon.Visible = true;

                // Application.Run without a form keeps the message loop alive for the tray menu
                // and the timer until an exit call.
                startPollingInterval();

                Application.Run();
            }
            catch(Exception ex)
            {
                MessageBox.Show("ERRORS OCCURRED.  PLEASE REINSTALL ICM:\n\n" + ex.Message + "\n" + ex.StackTrace);

                Application.Exit();
                Environment.Exit(0);
            }
        }

        public static void show_about(object sender, EventArgs e)
        {
            Form openme = new AboutForm();
            openme.Show();
        }

        public static void show_logfile_viewer(object sender, EventArgs e)
        {
            Form openme = new LogViewer();
            openme.Show();
        }

        /// <summary>
        /// Hides the tray icon before exiting so it doesn't stay in the tray after the process
        /// ends.
        /// </summary>
        public static void stop_icm(object sender, EventArgs e)
        {
            trayicon.Visible = false;
            Application.Exit();
            Environment.Exit(0);
        }

        public static void show_administration(object sender, EventArgs e)
        {
            Form openme = new OptionsForm();
            openme.Show();
        }

        /// <summary>
        /// The first tick comes after one second; each poll then sets Interval from the "sleep"
        /// setting, so later ticks follow that value.
        /// </summary>
        public static void startPollingInterval()
        {
            theTimer.AutoReset = true;
            theTimer.Enabled = true;
            theTimer.Interval = 1000; // once per second 
            theTimer.Start();
        }

        /// <summary>
        /// Runs on the UI thread through theTimer's SynchronizingObject, set in Main.
        /// </summary>
        private static void theTimer_Elapsed(object theSender, ElapsedEventArgs e)
        {
            poll();
        }

        /// <summary>
        /// Opens HKLM\SOFTWARE\ICM for writing and stores every value as a string; any failure
        /// reaches the caller.
        /// </summary>
        public static void set_value(string key, string value)
        {
            RegistryKey icmkey = Registry.LocalMachine;
            icmkey = icmkey.OpenSubKey("SOFTWARE\\ICM", true);
            icmkey.SetValue(key, value, RegistryValueKind.String);
            icmkey.Close();
        }

        /// <summary>
        /// Any failure, such as a missing key or value, returns "ERROR!!!", which matches none of
        /// "up", "down" or "1" that callers compare with.
        /// </summary>
        public static string get_value(string key)
        {
            try
            {
                RegistryKey rlm = Registry.LocalMachine;
                using (RegistryKey skm = rlm.OpenSubKey("SOFTWARE\\ICM"))
                    return skm.GetValue(key).ToString();
            }
            catch (Exception)
            {
                return "ERROR!!!";
            }
        }

        // log entries format
        // day month year, 15:58:23, UP/DOWN, local_file_time

        private static void write_log_entry(string up_or_down)
        {
            // Index 0 is a placeholder so DateTime.Month, 1 to 12, indexes the names directly.
            string[] months = new string[] {"Invalid", "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };

            // One log file per month, for example "March 2014.log", which the viewer lists and
            // parses.
            // The clock is read once, so the file name and every field come from one moment.
            DateTime now = DateTime.Now;
            string fname = get_value("logfiledir") + "\\" + months[now.Month] + " " + now.Year +".log";

            // Example: "3 March 2014,15:58:23,DOWN,<ticks>"; the time's format follows the current
            // culture, and the filetime ticks are what LogViewer subtracts to measure outages.
            string thelogline = now.Day + " " + months[now.Month] + " " + now.Year + "," + now.ToLongTimeString() + "," + up_or_down.ToUpper() + "," + now.ToFileTime();

            // Opens in append mode, creating the month's file if it doesn't exist yet.
            StreamWriter w = new StreamWriter(fname, true);
            w.WriteLine(thelogline);
            w.Close();
        }

        private static void poll()
        {
            // "sleep" is in seconds; for example "30" sets the next tick 30,000 ms away.
            theTimer.Interval = (Double.Parse( get_value("sleep")) * 1000);

            string server = get_value("server");

            try
            {
                using (System.Net.Sockets.Socket theSocket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp))
                {
                    // A finished connect counts as up; any exception, such as a failed name lookup
                    // or a refused connection, leads to the down branch.
                    theSocket.Connect(server, Int32.Parse(get_value("port")));
                    theSocket.Close();
                }

                // Only a change from the stored "down" is logged, so a steady connection writes
                // nothing.
                if (get_value("last").ToLower() == "down")
                {
                    set_value("last", "up");

                    write_log_entry("up");

                    if( get_value("showtooltips") == "1")
                        trayicon.ShowBalloonTip(5000, "Internet Connection Monitor", "Internet Connection UP\n" + DateTime.Now.ToLocalTime(), System.Windows.Forms.ToolTipIcon.Info);
                }
            }
            catch (Exception)
            {
                if (get_value("last").ToLower() == "up")
                {
                    set_value("last", "down");

                    write_log_entry("down");

                    if (get_value("showtooltips") == "1")
                        trayicon.ShowBalloonTip(5000, "Internet Connection Monitor", "Internet Connection DOWN\n" + DateTime.Now.ToLocalTime(), System.Windows.Forms.ToolTipIcon.Error);
                }
            }

            trayicon.Text = "Internet Connection Monitor\nCurrent Status: " + get_value("last").ToUpper();
            Icon previousicon = trayicon.Icon;
            // The file name comes from the stored state, such as "internet_up.ico", and the old
            // icon is disposed only after the new one is set.
            trayicon.Icon = new Icon(get_value("installdir") + "\\internet_" + get_value("last") + ".ico");
            if (previousicon != null)
                previousicon.Dispose();
        }


        /// <summary>
        /// Static and shared by Main, which configures it, and poll, which changes its interval on
        /// every tick.
        /// </summary>
        private static System.Timers.Timer theTimer = new System.Timers.Timer();
        /// <summary>
        /// Shared by Main, which sets its first icon and menu, and by poll and stop_icm.
        /// </summary>
        private static NotifyIcon trayicon = new NotifyIcon();
    }
}
