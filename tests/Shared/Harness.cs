/*
 * Provides what the shim tests share: finding the repository root and built programs, making
 * scratch folders and free loopback ports, writing the dealership settings file, and launching
 * programs under Mono. MonoRun starts a program with its output drained. It answers each expected
 * message box through xdotool, matched by exact window title, before waiting for the program to
 * exit. ApiStub launches the parts service program with a three-entry data file and blocks until
 * its port accepts connections. OneShotListener records the bytes of the first connection made to
 * a port.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace TestHarness
{
    /// <summary>Paths of the built programs and scratch folders.</summary>
    public static class Repo
    {
        /// <summary>
        /// Computed once, when the class is first used; every other path here is built under it.
        /// </summary>
        public static readonly string Root = FindRoot();

        /// <summary>
        /// Walks up from the test assembly's folder until it reaches a folder holding
        /// MicroficheServer.slnx, and returns that folder as the root.
        /// </summary>
        private static string FindRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(System.IO.Path.Combine(dir.FullName, "MicroficheServer.slnx")))
            {
                dir = dir.Parent;
            }
            return dir.FullName;
        }

        /// <summary>
        /// Example: Path("scripts/install-cert.sh") gives Root/scripts/install-cert.sh.
        /// </summary>
        public static string Path(string relative) => System.IO.Path.Combine(Root, relative);

        public static string NewWorkDir()
        {
            // A new GUID in each name keeps folders from separate calls apart; nothing here
            // deletes the folder.
            var dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "fiche-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static int FreePort()
        {
            // Port 0 lets the operating system pick an unused port, which is read back and
            // released so the caller can bind it.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>Runs scripts/install-cert.sh (once per machine); returns the folder with its .pfx and .pem.</summary>
        public static string InstallCertificate()
        {
            // The script path is quoted so a root folder with spaces stays one argument, and the
            // call blocks until the script ends.
            using (var p = Process.Start(new ProcessStartInfo("bash", "\"" + Path("scripts/install-cert.sh") + "\"") { UseShellExecute = false }))
            {
                p.WaitForExit();
                if (p.ExitCode != 0) throw new Exception("install-cert.sh failed");
            }
            // The returned folder is under the user's home directory; this method does not check
            // that it exists.
            return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".fiche-cert");
        }

        /// <summary>Writes the dealership file as the programs read it from a working directory under Mono.</summary>
        public static void WriteDealership(string dir, int port, string auth) =>
            File.WriteAllText(System.IO.Path.Combine(dir, "\\CurrentDealership.txt"),
                "{\"Protocol\":\"http:\",\"Host\":\"127.0.0.1:" + port + "\",\"OrganizationId\":\"org1\",\"DealerShipId\":\"dlr1\",\"FicheAuth\":\"" + auth + "\"}");
    }

    /// <summary>Runs a built program under Mono, closing the message boxes it shows.</summary>
    public static class MonoRun
    {
        public static Process Start(string exe, string workDir, params string[] args)
        {
            // Each argument is wrapped in double quotes so paths with spaces reach the program as
            // single arguments.
            var info = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                WorkingDirectory = workDir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            var p = Process.Start(info);
            // Both streams are redirected and read asynchronously with empty handlers, so output
            // is drained and discarded and the child never stalls on a full pipe.
            p.OutputDataReceived += (s, e) => { };
            p.ErrorDataReceived += (s, e) => { };
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            return p;
        }

        /// <summary>Runs to the end; each box titled in <paramref name="boxes"/> must show and is answered with Enter.</summary>
        public static int Run(string exe, string workDir, string[] args, params string[] boxes)
        {
            using (var p = Start(exe, workDir, args))
            {
                // Boxes are awaited in the given order, up to 30 seconds each. If a box never
                // appears, the program is killed so no process is left behind, and the test fails.
                foreach (var title in boxes)
                {
                    if (!CloseWindow(title, 30))
                    {
                        Kill(p);
                        throw new Exception("no window titled " + title);
                    }
                }
                // After the last box, the program gets up to 60 seconds to exit on its own.
                if (!p.WaitForExit(60000))
                {
                    Kill(p);
                    throw new TimeoutException(exe + " did not exit");
                }
                return p.ExitCode;
            }
        }

        /// <summary>Waits for a window of this title (xdotool), types the text when given, then presses the key (Enter) in it.</summary>
        public static bool CloseWindow(string title, int seconds, string text = null, string key = "Return")
        {
            // Polls every 200 ms until the deadline and returns false if no window ever matched.
            var until = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < until)
            {
                // The title is anchored with ^ and $ so only an exact name matches; the first
                // non-empty output line is taken as the window id.
                var id = Xdotool("search --name \"^" + title + "$\"").Split('\n').FirstOrDefault(l => l.Trim().Length > 0);
                if (id != null)
                {
                    // Pauses 300 ms after the window is found, then sends the optional text and
                    // then the key to that window id.
                    Thread.Sleep(300);
                    if (text != null) Xdotool("type --window " + id.Trim() + " \"" + text + "\"");
                    Xdotool("key --window " + id.Trim() + " " + key);
                    return true;
                }
                Thread.Sleep(200);
            }
            return false;
        }

        public static string Xdotool(string args)
        {
            using (var p = Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true }))
            {
                // Standard output is read to the end before waiting for exit, so a long search
                // result cannot block the child on its pipe.
                var output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }

        public static void Kill(Process p)
        {
            // Exceptions are swallowed because the process may exit between the HasExited check
            // and Kill.
            try { if (!p.HasExited) p.Kill(); } catch { }
        }
    }

    /// <summary>The parts web service stand-in (stubs/CaldatraApi) on a free loopback port.</summary>
    public sealed class ApiStub : IDisposable
    {
        /// <summary>
        /// Passed to the stub as its third argument, and written into the dealership file by tests
        /// that expect access to succeed.
        /// </summary>
        public const string Auth = "secret-fedauth";
        /// <summary>
        /// Chosen when the instance is created, before the constructor body runs, so the port is
        /// known when the stub is launched.
        /// </summary>
        public readonly int Port = Repo.FreePort();
        private readonly Process _process;

        public ApiStub()
        {
            var dir = Repo.NewWorkDir();
            var data = System.IO.Path.Combine(dir, "parts.json");
            // Three parts: the first has every field, the second only some, and the third is under
            // the K&N catalog. The shim tests' expected replies are built from these values.
            File.WriteAllText(data, @"[
 {""CatalogCodeValue"":""HON"",""PartNumber"":""11191-HA5-306"",""Description"":""Gasket"",""BinLocation"":""A1"",""QuantyOnHand"":""4"",""QuantityOnOrder"":""1"",""DealerCost"":""3.10"",""SuggestRetailPrice"":""5.99"",""CustomerPrice"":""5.50"",""UnitOfMeasure"":""EA"",""Comments"":""ok""},
 {""CatalogCodeValue"":""HON"",""PartNumber"":""90001-KA3-000"",""Description"":""Bolt"",""QuantyOnHand"":""12"",""DealerCost"":""0.50""},
 {""CatalogCodeValue"":""K&N"",""PartNumber"":""33-2129"",""Description"":""Air filter"",""QuantyOnHand"":""2""}
]");
            // The stub gets the port, the data file and the auth as arguments, with the scratch
            // folder as its working directory.
            _process = MonoRun.Start(Repo.Path("stubs/CaldatraApi/bin/Debug/CaldatraApi.exe"), dir, Port.ToString(), data, Auth);
            var until = DateTime.Now.AddSeconds(20);
            // Retries a loopback connect every 100 ms. Once 20 seconds have passed, the filter
            // stops matching and the SocketException leaves the constructor.
            while (true)
            {
                try
                {
                    using (var c = new TcpClient()) { c.Connect(IPAddress.Loopback, Port); }
                    return;
                }
                catch (SocketException) when (DateTime.Now < until)
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Kills the stub process; the scratch folder and data file stay on disk.
        /// </summary>
        public void Dispose() => MonoRun.Kill(_process);
    }

    /// <summary>Accepts one connection on a loopback port and collects what it sends until it closes.</summary>
    public sealed class OneShotListener : IDisposable
    {
        private readonly TcpListener _listener;
        public readonly Task<byte[]> Received;

        public OneShotListener(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            // ReuseAddress lets a fixed port such as 3500 be bound again right after an earlier
            // listener on it was stopped.
            _listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _listener.Start();
            // Accepts one client on a worker thread and copies its stream until the peer closes,
            // so the result holds everything sent on that connection.
            Received = Task.Run(() =>
            {
                using (var client = _listener.AcceptTcpClient())
                using (var ms = new MemoryStream())
                {
                    client.GetStream().CopyTo(ms);
                    return ms.ToArray();
                }
            });
        }

        /// <summary>
        /// Returns null when nothing finished in time, and an empty string when a client connected
        /// and closed without sending anything.
        /// </summary>
        public string Text(int seconds = 20) =>
            Received.Wait(seconds * 1000) ? System.Text.Encoding.UTF8.GetString(Received.Result) : null;

        /// <summary>
        /// Stopping the listener makes a still-pending accept fail, so Received ends faulted
        /// instead of waiting forever.
        /// </summary>
        public void Dispose() => _listener.Stop();
    }
}
