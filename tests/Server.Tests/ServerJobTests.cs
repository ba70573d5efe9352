/*
 * Runs the server jobs in name order on one ServerApp instance shared through the "server"
 * collection. With ordinal ordering, J1 to J4 run first, then the K jobs from the other half of
 * the partial class, then Z, which exits the program. Each job builds on what the ones before
 * left: J2's saved settings feed the K jobs, and Z must come last because nothing runs after the
 * window closes. Modal dialogs are opened with Post and closed from outside with
 * MonoRun.CloseWindow, because Invoke would block until the dialog closed.
 */
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using MicroficheServer;
using MicroficheServer.Properties;
using TestHarness;
using Xunit;

namespace Server.Tests
{
    /// <summary>The server's jobs, in order on one running server; Z_ exits it.</summary>
    [Collection("server")]
    [TestCaseOrderer("Server.Tests.ByName", "Server.Tests")]
    public partial class ServerJobTests
    {
        private readonly ServerApp app;

        /// <summary>
        /// xUnit passes the one fixture instance to every test class in the collection, so all the
        /// tests see the same server.
        /// </summary>
        public ServerJobTests(ServerApp app)
        {
            this.app = app;
        }

        [Fact]
        public void J1_StartShowsTheWindowStartsTheListenersAndAsksForCatalogs()
        {
            Assert.Equal("Prirero CALDATRA Microfiche Server", app.Ui(() => app.Window.Text));
            var menus = app.Ui(() => ServerApp.Field<MenuStrip>(app.Window, "menuStrip1").Items.Cast<ToolStripItem>().Select(i => i.Text).ToArray());
            Assert.Equal(new[] { "File", "Options" }, menus.Take(2));
            // The window's trace line and a live connect both confirm port 5655. Port 3500 is the
            // shim listener.
            Assert.True(app.HasLine("WebSocket - Server Started on Port 5655"));
            Assert.True(ServerApp.Listening(5655));
            Assert.True(ServerApp.Listening(3500));
            // The fixture enabled no catalog, so this dialog is still open from start.
            Assert.NotNull(app.OpenForm<FicheChoices>());
        }

        [Fact]
        public void J2_FicheChoicesRefusesABadPortSavesOnOkAndCancelKeeps()
        {
            // The dialog opened at start: a Snap-on catalog with no port is refused.
            var choices = app.OpenForm<FicheChoices>();
            // Posted because OK with no port shows a modal error box, which Invoke would wait on.
            app.Post(() =>
            {
                choices.SnaponDesktopBox.Checked = true;
                choices.SnaponDesktopPort.Text = "";
                choices.OkButton.PerformClick();
            });
            Assert.True(MonoRun.CloseWindow(Resources.FicheChoices_BtnOkClick_Error_Port_Value_Required, 20));
            // The refused OK saves nothing.
            Assert.False(Settings.Default.SnaponDesktopEnabled);
            app.Ui(() => choices.CancelButtonControl.PerformClick());
            ServerApp.WaitFor(() => app.OpenForm<FicheChoices>() == null, "the dialog to close");
            Assert.False(Settings.Default.SnaponDesktopEnabled);

            // Options > Set Fiche Finder: Browse offers .exe files; OK saves, and Start uses the path at once (K3).
            app.Post(() => ServerApp.Field<ToolStripMenuItem>(app.Window, "setFicheFinderToolStripMenuItem").PerformClick());
            ServerApp.WaitFor(() => app.OpenForm<FicheChoices>() != null, "the dialog");
            choices = app.OpenForm<FicheChoices>();
            app.Post(() => choices.Controls.OfType<Button>().First(b => b.Text == "Browse...").PerformClick());
            // The filter being set shows the file dialog is open. It is then dismissed with
            // Escape, leaving the path field to be typed.
            ServerApp.WaitFor(() => app.Ui(() => choices.OpenFile.Filter) == "exe files (*.exe)|*.exe", "the file dialog");
            Assert.True(MonoRun.CloseWindow("Open", 20, key: "Escape"));
            app.Post(() =>
            {
                choices.HlsmBox.Checked = true;
                choices.HlsmPath.Text = app.HlsmPath;
                choices.SnaponDesktopBox.Checked = true;
                choices.SnaponDesktopPort.Text = "2399";
                choices.OkButton.PerformClick();
            });
            // A confirmation window with this title follows OK and must be closed before the
            // dialog goes away.
            Assert.True(MonoRun.CloseWindow("Set Fiche Finder", 20));
            ServerApp.WaitFor(() => app.OpenForm<FicheChoices>() == null, "the dialog to close");
            // Reload reads the stored settings again, so the asserts check what was saved rather
            // than values held in memory.
            Settings.Default.Reload();
            Assert.True(Settings.Default.HlsmEnabled);
            Assert.Equal(app.HlsmPath, Settings.Default.HlsmFichePath);
            Assert.Equal("2399", Settings.Default.SnaponDesktopPort);
        }

        [Fact]
        public void J3_TraceOffStopsTheLinesAndTraceOnResumes()
        {
            app.Ui(() => ServerApp.Field<ToolStripMenuItem>(app.Window, "traceOffToolStripMenuItem").PerformClick());
            // TextOut is called off the UI thread, and with tracing off it adds no line.
            app.Window.TextOut("while tracing is off");
            Assert.False(app.HasLine("while tracing is off"));
            Assert.False(Settings.Default.Trace);
            app.Ui(() => ServerApp.Field<ToolStripMenuItem>(app.Window, "traceToolStripMenuItem").PerformClick());
            app.Window.TextOut("while tracing is on");
            Assert.True(app.HasLine("while tracing is on"));
            Assert.True(Settings.Default.Trace);
        }

        [Fact]
        public void J4_PolicyPortAnswersWithThePolicyDocument()
        {
            using (var client = new TcpClient("127.0.0.1", 943))
            {
                var request = Encoding.UTF8.GetBytes("<policy-file-request/>");
                client.GetStream().Write(request, 0, request.Length);
                // The server sends the policy document and closes the connection, which lets
                // ReadToEnd return.
                var answer = new StreamReader(client.GetStream(), Encoding.UTF8).ReadToEnd();
                Assert.Equal(Resources.PolicyReturnValue, answer);
                Assert.Contains("<access-policy>", answer);
            }
        }

        [Fact]
        public void Z_ExitStopsTheListenersAndClosesTheWindow()
        {
            // The policy port closes with its accept pending, and the program goes on.
            Program.Ps.Close();
            // Waits until connects to 943 are refused.
            ServerApp.WaitFor(() => !ServerApp.Listening(943), "the policy port to close");
            // Gives the closed listener's pending accept time to finish before the window is
            // checked.
            System.Threading.Thread.Sleep(500);
            Assert.True(app.HasLine("WebSocket - Server Started on Port 5655"));
            // Posted because Exit ends the UI thread's message loop, and an Invoke would not
            // return.
            app.Post(() => ServerApp.Field<ToolStripMenuItem>(app.Window, "exitToolStripMenuItem").PerformClick());
            // Main returns once the window closes. After that, ports 5655 and 3500 must refuse
            // connects.
            Assert.True(app.UiThread.Join(30000));
            Assert.False(ServerApp.Listening(5655));
            Assert.False(ServerApp.Listening(3500));
        }
    }
}
