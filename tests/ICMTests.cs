using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ICM.Tests
{
    /// <summary>
    /// Each test gets a fresh HKLM\SOFTWARE\ICM, as the installer leaves it, in a temporary
    /// Mono registry store, and an empty log folder.
    /// </summary>
    public class ICMTests : IDisposable
    {
        static ICMTests()
        {
            // A static constructor runs before the first test instance is created, so the variable
            // is set before any Registry access in the process.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "icm-registry-" + Guid.NewGuid()));
        }

        /// <summary>
        /// Field initializers run before the constructor body, so the folder already exists when it
        /// is stored as logfiledir.
        /// </summary>
        private readonly string logdir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "icm-logs-" + Guid.NewGuid())).FullName;
        private readonly RegistryKey key;

        public ICMTests()
        {
            // Passing false means no error is raised if the key is absent. Deleting the key first
            // drops any values a previous test added or changed.
            Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE\\ICM", false);
            key = Registry.LocalMachine.CreateSubKey("SOFTWARE\\ICM");
            key.SetValue("installdir", AppDomain.CurrentDomain.BaseDirectory);
            key.SetValue("logfiledir", logdir);
            key.SetValue("server", "127.0.0.1");
            key.SetValue("port", "1");
            key.SetValue("sleep", "30");
            // Starting from "down" makes the first poll that reaches a listener a change to up,
            // which the tests expect to see logged.
            key.SetValue("last", "down");
            key.SetValue("showtooltips", "0");
            key.SetValue("entryhidetime", "15");
        }

        public void Dispose()
        {
            // ToList copies the list first, because closing a form removes it from OpenForms while
            // the loop is running.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                form.Close();
            Directory.Delete(logdir, true);
        }

        private static T Field<T>(object owner, string name)
        {
            // GetField returns null for a wrong name, so a misspelt field name fails here with a
            // NullReferenceException.
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        private static void Poll()
        {
            // poll is private, static and takes no arguments. Invoking it directly runs exactly
            // one poll synchronously, without the timer.
            typeof(Program).GetMethod("poll", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        }

        private string MonthLog()
        {
            // Log files are named after the current month in the invariant culture, for example
            // "May 2014.log".
            return Path.Combine(logdir, DateTime.Now.ToString("MMMM yyyy", CultureInfo.InvariantCulture) + ".log");
        }

        [Fact]
        public void PollLogsEachChangeBetweenUpAndDown()
        {
            // Port 0 lets the OS pick a free port, which LocalEndpoint reports after Start.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Program.set_value("port", ((IPEndPoint)listener.LocalEndpoint).Port.ToString());

            Poll();
            Assert.Equal("up", Program.get_value("last"));
            listener.Stop();
            Poll();
            Assert.Equal("down", Program.get_value("last"));
            // A third poll while the server is still down must add no line, so the file has
            // exactly two lines.
            Poll();

            string[] lines = File.ReadAllLines(MonthLog());
            Assert.Equal(2, lines.Length);
            // Each line begins with the date and a comma, for example "1 May 2014,".
            Assert.StartsWith(DateTime.Now.ToString("d MMMM yyyy,", CultureInfo.InvariantCulture), lines[0]);
            Assert.Contains(",UP,", lines[0]);
            Assert.Contains(",DOWN,", lines[1]);
        }

        [Fact]
        public void StartPollsOnTheTimer()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The key is written and flushed so the separate ICM.exe process can read the new port
            // from the shared store.
            key.SetValue("port", ((IPEndPoint)listener.LocalEndpoint).Port.ToString());
            key.Flush();

            // The child process inherits MONO_REGISTRY_PATH from this process's environment, so it
            // reads the same test key.
            Process icm = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ICM.exe") + "\"") { UseShellExecute = false });
            try
            {
                // This waits up to 300 × 100 ms = 30 s for the first log file, then checks that
                // the process is still running.
                for (int i = 0; i < 300 && !File.Exists(MonthLog()); i++)
                    System.Threading.Thread.Sleep(100);
                Assert.False(icm.HasExited);
                Assert.Contains(",UP,", File.ReadAllText(MonthLog()));
            }
            finally
            {
                // Kill is in finally so a failed assertion does not leave ICM.exe running.
                icm.Kill();
                listener.Stop();
            }
        }

        [Fact]
        public void AboutShowsTheVersion()
        {
            // show_about is called like an event handler with a null sender. It has to leave the
            // form open so that OpenForms can find it.
            Program.show_about(null, EventArgs.Empty);

            AboutForm about = Application.OpenForms.OfType<AboutForm>().Single();
            Assert.Contains(typeof(Program).Assembly.GetName().Version.ToString(), Field<Label>(about, "versionLabel").Text);
        }

        [Fact]
        public void OptionsShowAndSaveTheSettings()
        {
            // These values are stored before the form opens so that its Load handler shows them
            // instead of the baseline.
            Program.set_value("port", "8080");
            Program.set_value("sleep", "45");
            Program.set_value("entryhidetime", "20");
            Program.show_administration(null, EventArgs.Empty);

            OptionsForm options = Application.OpenForms.OfType<OptionsForm>().Single();
            Assert.Equal("127.0.0.1", Field<TextBox>(options, "server").Text);
            Assert.Equal(8080m, Field<NumericUpDown>(options, "port").Value);
            Assert.Equal(45m, Field<NumericUpDown>(options, "sleep").Value);
            Assert.Equal(logdir, Field<TextBox>(options, "logfiledir").Text);
            Assert.False(Field<CheckBox>(options, "showtooltips").Checked);
            Assert.Equal(20m, Field<NumericUpDown>(options, "entryhidetime").Value);

            Field<TextBox>(options, "server").Text = "localhost";
            Field<NumericUpDown>(options, "port").Value = 8081;
            Field<NumericUpDown>(options, "sleep").Value = 5;
            Field<TextBox>(options, "logfiledir").Text = Path.GetTempPath();
            Field<CheckBox>(options, "showtooltips").Checked = true;
            Field<NumericUpDown>(options, "entryhidetime").Value = 60;
            // PerformClick runs saveButton_Click, which writes every field and closes the form;
            // the last assertion checks that it closed.
            Field<Button>(options, "saveButton").PerformClick();

            Assert.Equal("localhost", Program.get_value("server"));
            Assert.Equal("8081", Program.get_value("port"));
            Assert.Equal("5", Program.get_value("sleep"));
            Assert.Equal(Path.GetTempPath(), Program.get_value("logfiledir"));
            Assert.Equal("1", Program.get_value("showtooltips"));
            Assert.Equal("60", Program.get_value("entryhidetime"));
            Assert.Empty(Application.OpenForms.OfType<OptionsForm>());
        }

        private static string Line(int day, int hour, int minute, int second, string state)
        {
            DateTime t = new DateTime(2014, 5, day, hour, minute, second);
            // For example, Line(1, 10, 0, 5, "UP") gives "1 May 2014,10:00:05,UP," followed by the
            // local time as a Windows file time.
            return day + " May 2014," + t.ToString("HH:mm:ss") + "," + state + "," + t.ToFileTime() + "\n";
        }

        private string ViewerText()
        {
            Program.show_logfile_viewer(null, EventArgs.Empty);
            LogViewer viewer = Application.OpenForms.OfType<LogViewer>().Single();
            string text = Field<RichTextBox>(viewer, "filecontents").Text;
            // Closing the viewer here lets the next ViewerText call find exactly one viewer.
            Field<ToolStripMenuItem>(viewer, "exitToolStripMenuItem").PerformClick();
            Assert.Empty(Application.OpenForms.OfType<LogViewer>());
            return text;
        }

        [Fact]
        public void LogViewerSummarisesLogsAndShowsOtherFilesAsTheyAre()
        {
            // The 10:00:00 DOWN and 10:00:05 UP pair is a 5 s outage, under the 15 s
            // entryhidetime, so it is missing from the expected text. The outage from 11:00:00 to
            // 12:01:01 lasts 1 h 1 min 1 s and is shown with its Time Down.
            File.WriteAllText(Path.Combine(logdir, "May 2014.log"),
                Line(1, 8, 0, 0, "UP") + Line(1, 10, 0, 0, "DOWN") + Line(1, 10, 0, 5, "UP") + Line(1, 11, 0, 0, "DOWN") + Line(1, 12, 1, 1, "UP") +
                Line(2, 9, 0, 0, "DOWN"));
            string rule = "\n------------------------------------------------------------------\n";
            Assert.Equal("1 May 2014" + rule + "08:00:00\t\tConnection UP\n" +
                "11:00:00\t\tConnection DOWN\n12:01:01\t\tConnection UP\n\tTime Down: 1 hours, 1 minutes, 1 seconds\n\n\n\n" +
                "2 May 2014" + rule + "09:00:00\t\tConnection DOWN", ViewerText());

            File.Delete(Path.Combine(logdir, "May 2014.log"));
            File.WriteAllText(Path.Combine(logdir, "notes.txt"), "kept, as it is\n");
            // A file that is not a month log is shown exactly as written.
            Assert.Equal("kept, as it is\n", ViewerText());
        }
    }
}
