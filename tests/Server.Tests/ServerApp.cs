using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using MicroficheServer;
using MicroficheServer.Properties;
using TestHarness;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Server.Tests
{
    /// <summary>
    /// The server started as Program.Main starts it, on its own UI thread, in a scratch working
    /// directory, once for all the server tests (Main runs once per process).
    /// </summary>
    public sealed class ServerApp
    {
        public readonly string WorkDir = Repo.NewWorkDir();
        public readonly ApiStub Api = new ApiStub();
        public Thread UiThread;
        public readonly string HlsmPath;

        public ServerApp()
        {
            Repo.InstallCertificate();
            Environment.CurrentDirectory = WorkDir;
            // A stale FedAuth until a client sets the dealership up.
            Repo.WriteDealership(WorkDir, Api.Port, "stale");
            // A program for the Start command: a native "hlsm" that runs for a while.
            var source = System.IO.Path.Combine(WorkDir, "hlsm.c");
            System.IO.File.WriteAllText(source, "#include <unistd.h>\nint main(void){sleep(30);return 0;}\n");
            HlsmPath = System.IO.Path.Combine(WorkDir, "hlsm");
            System.Diagnostics.Process.Start("gcc", "-o \"" + HlsmPath + "\" \"" + source + "\"").WaitForExit();
            // No catalog enabled, so the FicheChoices dialog opens at start.
            var settings = Settings.Default;
            settings.HlsmEnabled = settings.AriEnabled = settings.AriWebEnabled = settings.HondaCdEnabled = false;
            settings.SnaponDesktopEnabled = settings.SnaponWebEnabled = false;
            settings.WsPortNo = "5655";
            // No HLSM program yet: J2 gives its path in the dialog and K3 starts it.
            settings.HlsmFichePath = "";
            settings.AriFichePath = "/nonexistent/ARI.exe";
            settings.Trace = true;
            settings.Save();
            var main = typeof(MainWindow).Assembly.GetType("MicroficheServer.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            UiThread = new Thread(() => main.Invoke(null, null)) { IsBackground = true };
            UiThread.SetApartmentState(ApartmentState.STA);
            UiThread.Start();
            WaitFor(() => OpenForm<FicheChoices>() != null, "the FicheChoices dialog");
        }

        public MainWindow Window => Program.TheMainWindow;

        public static void WaitFor(Func<bool> condition, string what, int seconds = 30)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > until) throw new TimeoutException("waited for " + what);
                Thread.Sleep(100);
            }
        }

        /// <summary>Runs work on the UI thread and returns its result.</summary>
        public T Ui<T>(Func<T> work) => (T)Window.Invoke(work);

        public void Ui(Action work) => Window.Invoke(work);

        /// <summary>Starts work on the UI thread without waiting (for modal dialogs).</summary>
        public void Post(Action work) => Window.BeginInvoke(work);

        public T OpenForm<T>() where T : Form
        {
            if (Window == null || !Window.IsHandleCreated) return null;
            return Ui(() => Application.OpenForms.OfType<T>().FirstOrDefault());
        }

        public static T Field<T>(object owner, string name) =>
            (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

        public string[] Lines() => Ui(() => Field<ListBox>(Window, "listBox1").Items.Cast<string>().ToArray());

        public bool HasLine(string text) => Lines().Any(l => l.Contains(text));

        public static bool Listening(int port)
        {
            try
            {
                using (var client = new TcpClient()) { client.Connect("127.0.0.1", port); }
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }

    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerApp>
    {
    }

    /// <summary>Runs a class's tests in the order of their names (J1_, J2_, ..., Z_).</summary>
    public class ByName : ITestCaseOrderer
    {
        public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase =>
            testCases.OrderBy(t => t.TestMethod.Method.Name, StringComparer.Ordinal);
    }
}
