using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DT50WindowsConnector;
using Xunit;

// The program's state (Main.mDt50) is static and the stand-ins take /dev links: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DT50Tests
{
    /// <summary>
    /// One thread that runs a Windows Forms message loop, as the program's own thread does, so that
    /// the BackgroundWorker events of the forms and the device reach them.
    /// </summary>
    internal static class Ui
    {
        private static readonly Control marshal;

        static Ui()
        {
            Control created = null;
            ManualResetEvent ready = new ManualResetEvent(false);
            Thread thread = new Thread(() =>
            {
                created = new Control();
                created.CreateControl();
                IntPtr handle = created.Handle;
                ready.Set();
                Application.Run();
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.WaitOne();
            marshal = created;
        }

        /// <summary>Runs func on the UI thread; fails, rather than hangs, when a dialog blocks it.</summary>
        public static T Call<T>(Func<T> func)
        {
            IAsyncResult result = marshal.BeginInvoke(func);
            Assert.True(result.AsyncWaitHandle.WaitOne(30000), "The UI thread is blocked");
            return (T)marshal.EndInvoke(result);
        }

        public static void Do(Action action)
        {
            Call(() =>
            {
                action();
                return true;
            });
        }

        /// <summary>Starts an action that may open a modal dialog, without waiting for it.</summary>
        public static void Post(Action action)
        {
            marshal.BeginInvoke(action);
        }

        public static bool WaitFor(Func<bool> condition, double seconds = 10)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end)
            {
                if (Call(condition))
                {
                    return true;
                }
                Thread.Sleep(50);
            }
            return Call(condition);
        }

        public static T WaitForForm<T>(string typeName = null) where T : Form
        {
            T found = null;
            WaitFor(() => (found = Application.OpenForms.OfType<T>().FirstOrDefault(
                f => f.Visible && (typeName == null || f.GetType().Name == typeName))) != null);
            Assert.True(found != null, string.Join(",", Call(() => Application.OpenForms.Cast<Form>().Select(f => f.GetType().Name + ":" + f.Visible).ToArray())));
            return found;
        }

        /// <summary>The text of the message box that is open (Mono's MessageBoxForm), which it closes.</summary>
        public static string CloseMessageBox()
        {
            Form box = WaitForForm<Form>("MessageBoxForm");
            return Call(() =>
            {
                string text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                box.Close();
                return text;
            });
        }

        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(owner);
        }
    }

    /// <summary>
    /// The DT50 stand-in of stubs/ (dt50_standin.py), as a process of its own on a /dev link.
    /// </summary>
    internal sealed class StandIn : IDisposable
    {
        private readonly Process process;

        public readonly string Port;

        public StandIn(string model, string port = "/dev/ttyUSB50", string extra = "")
        {
            Port = port;
            ProcessStartInfo info = new ProcessStartInfo("python3",
                string.Format("\"{0}\" --model {1} --link {2} {3}", Script, model, port, extra));
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            process = Process.Start(info);
            Assert.Equal("ready " + port, process.StandardOutput.ReadLine());
        }

        public static string Script
        {
            get
            {
                DirectoryInfo dir = new DirectoryInfo(Path.GetDirectoryName(typeof(StandIn).Assembly.Location));
                while (!File.Exists(Path.Combine(dir.FullName, "stubs", "dt50_standin.py")))
                {
                    dir = dir.Parent;
                }
                return Path.Combine(dir.FullName, "stubs", "dt50_standin.py");
            }
        }

        /// <summary>Stops the module (SIGSTOP), so that nothing answers until Thaw.</summary>
        public void Freeze()
        {
            Signal("STOP");
        }

        public void Thaw()
        {
            Signal("CONT");
        }

        private void Signal(string name)
        {
            Process.Start("kill", "-" + name + " " + process.Id).WaitForExit();
        }

        public void Dispose()
        {
            Thaw();
            Signal("TERM");
            process.WaitForExit(5000);
        }
    }

    /// <summary>
    /// The program's Main window, created and shown on the UI thread; on Dispose the device is
    /// disconnected and the window closed.
    /// </summary>
    internal sealed class MainWindow : IDisposable
    {
        public readonly Main Form;

        public MainWindow()
        {
            Main.mDt50 = null;
            Form = Ui.Call(() =>
            {
                Main main = new Main();
                main.Show();
                return main;
            });
        }

        public T Get<T>(string name)
        {
            return Ui.Field<T>(Form, name);
        }

        /// <summary>The log pane's text, without carriage returns.</summary>
        public string Log
        {
            get { return Ui.Call(() => Get<RichTextBox>("tbOutput").Text.Replace("\r", "")); }
        }

        public void Click(string name)
        {
            Ui.Do(() =>
            {
                object item = Get<object>(name);
                if (item is Button)
                {
                    ((Button)item).PerformClick();
                }
                else
                {
                    ((ToolStripItem)item).PerformClick();
                }
            });
        }

        public bool WaitForLog(string text, double seconds = 15)
        {
            return Ui.WaitFor(() => Get<RichTextBox>("tbOutput").Text.Replace("\r", "").Contains(text.Replace("\r", "")), seconds);
        }

        public void Choose(string comboName, string item)
        {
            Ui.Do(() => Get<ComboBox>(comboName).SelectedItem = item);
        }

        public string Text(string comboName)
        {
            return Ui.Call(() => Get<ComboBox>(comboName).Text);
        }

        /// <summary>Chooses the port and clicks Connect; returns once the device is connected.</summary>
        public void Connect(string port)
        {
            Choose("cbComPort", port);
            Click("bConnect");
            Assert.True(WaitForLog("ConnectionState : Connected"), Log);
        }

        /// <summary>Types text into the send box and clicks Send.</summary>
        public void Send(string text, string terminator = "None")
        {
            Ui.Do(() =>
            {
                Get<ComboBox>("cbTerminChar").Text = terminator;
                Get<TextBox>("tbSendSerial").Text = text;
                Get<Button>("bSendSerial").PerformClick();
            });
        }

        public void EnterAtMode()
        {
            Click("bATMode");
            Assert.True(WaitForLog("Device Entered AT Mode"), Log);
        }

        public void Dispose()
        {
            if (Main.mDt50 != null && Main.mDt50.IsConnected)
            {
                Ui.Do(() => Main.mDt50.Disconnect());
                Ui.WaitFor(() => !Main.mDt50.IsConnected);
            }
            // The window and any dialog a failed test left open.
            Ui.Do(() =>
            {
                foreach (Form open in Application.OpenForms.Cast<Form>().ToArray())
                {
                    open.Dispose();
                }
            });
            Main.mDt50 = null;
            Main.serialPortPara = null;
        }
    }
}
