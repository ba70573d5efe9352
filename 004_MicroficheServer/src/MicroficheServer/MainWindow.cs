/*
 * Main window of the server: it shows trace text in a list box and owns the listeners. Its Load
 * handler calls InitCom, which creates one WebSockets object and hands it to a ShmListener on
 * loopback port 3500 and to a SnapOnListener. When every data-source setting is off, Load then
 * opens FicheChoices. Listener threads report through TextOut, which passes the text to the UI
 * thread. The Exit item sets Program.Shutingdown before closing the WebSocket and stopping both
 * listeners, so callbacks still running return early rather than touch sockets being torn down.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using nsoftware.IPWorksWS;

namespace MicroficheServer
{
    public class MainWindow : Form
    {
        /// <summary>
        /// Set to true once InitCom has created the listeners.
        /// </summary>
        public static bool ComInited;
        public string Csid;
        public Mutex Listener;
        public ShmListener Sl;
        public SnapOnListener Sol;
        /// <summary>
        /// Handle of the window's system menu as GetSystemMenu returns it, kept as an int.
        /// </summary>
        private int _sSystemMenuHandle;
        /// <summary>
        /// When true, TextOut also adds each message to the list box; Debug output happens either
        /// way.
        /// </summary>
        private bool _trace;
        /// <summary>
        /// The single WebSockets instance that both listeners share; it stays null if its
        /// constructor threw in InitCom.
        /// </summary>
        private WebSockets _wsSockets;

        public MainWindow()
        {
            InitializeComponent();

            cmdDisableX_Click(null);

            Listener = new Mutex();
            _trace = Properties.Settings.Default.Trace;

            // This overwrites the value just read, so tracing is on at every start whatever Trace
            // On or Off saved last time.
            _trace = true;
        }

        /// <summary>
        /// Removes the entry at zero-based position 6 of the system menu, since 0x0400 is
        /// MF_BYPOSITION. In the standard window menu that entry is Close, so the title-bar X goes
        /// away and the Exit item becomes the way to shut down. Reading Handle creates the window
        /// handle, which is why this can already run from the constructor.
        /// </summary>
        private void cmdDisableX_Click(EventArgs e)
        {
            _sSystemMenuHandle = GetSystemMenu(Handle, false);
            DeleteMenu(_sSystemMenuHandle, 6, 0x0400);
        }

        protected override void OnClosed(EventArgs e)
        {
            // This only saves settings; the listeners are stopped by the Exit handler, not here.
            Properties.Settings.Default.Save();
        }

        private void InitCom()
        {
            // If either call throws, the error is shown and setup goes on, so the listeners may
            // receive a null or uninitialised WebSockets.
            try
            {
                _wsSockets = new WebSockets();
                _wsSockets.InitWebSockets();
            }
            catch (IPWorksWSException ex)
            {
                MessageBox.Show(this, ex.Message, Properties.Resources.MainWindow_InitCom_Error, 
                                MessageBoxButtons.OK);
            }

            // The null checks stop a second call from creating more listeners.
            if (Sl == null)
            {
                Sl = new ShmListener(50, 32767, _wsSockets);
                Sl.Init();
                Sl.Start(3500);
            }
        
            if (Sol == null)
            {
                Sol = new SnapOnListener(_wsSockets);

                // The web port wins when both SnapOn settings are enabled; when neither is
                // enabled, Sol is created but never started.
                if (Properties.Settings.Default.SnaponWebEnabled)
                {
                    Sol.Start(Properties.Settings.Default.SnaponWebPort);
                }
                else
                {
                    if(Properties.Settings.Default.SnaponDesktopEnabled)
                    {
                        Sol.Start(Properties.Settings.Default.SnaponDesktopPort);
                    }
                }
            }

            ComInited = true;
        }

        public void SetText(string str)
        {
            listBox1.Items.Add(str);
        }

        /// <summary>
        /// The InvokeRequired test is on Program.TheMainWindow, but Invoke runs on this form; the
        /// listeners call TextOut through Program.TheMainWindow, so both are the same form there.
        /// Invoke is synchronous, so a listener thread waits until the UI thread has added the
        /// line. Exceptions are swallowed, for example when the form is already disposed at exit.
        /// </summary>
        public void TextOut(string str)
        {
            Debug.WriteLine(str);
            if(_trace)
            {
                if (Program.TheMainWindow.InvokeRequired)
                {
                    SetTextCallback d = SetText;
                    try
                    {
                        Invoke(d, new object[] { str });
                    }
                    catch
                    {
                        // ignored
                    }
                }
                else
                {
                    SetText(str);
                }
            }
        }

        [DllImport("user32", CharSet = CharSet.Auto, ExactSpelling = true)]
        private static extern int GetSystemMenu(IntPtr hWnd, Boolean bRevert);

        [DllImport("user32", CharSet = CharSet.Auto, ExactSpelling = true)]
        private static extern Boolean DeleteMenu(int hMenu, Int32 uPosition, Int32 uFlags);

        #region FormEvents

        private void SetFicheFinderToolStripMenuItemClick(object sender, EventArgs e)
        {
            using (var fcForm = new FicheChoices()) {
                fcForm.ShowDialog();
            }
        }

        private void TraceToolStripMenuItemClick(object sender, EventArgs e)
        {
            _trace = true;
            Properties.Settings.Default.Trace = true;
            Properties.Settings.Default.Save();
        }

        private void TraceOffToolStripMenuItemClick(object sender, EventArgs e)
        {
            _trace = false;
            Properties.Settings.Default.Trace = false;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Each step is guarded, so an error while closing the WebSocket is shown but does not stop
        /// the listeners from being stopped. ShmListener.Stop releases a mutex taken in Start, and
        /// both run on this UI thread.
        /// </summary>
        private void ExitToolStripMenuItemClick(object sender, EventArgs e)
        {
            Properties.Settings.Default.Save();
            Program.Shutingdown = true;
            try
            {
                if (_wsSockets != null)
                {
                    _wsSockets.CloseWebSocket();
                }
            }
            catch (IPWorksWSException ex)
            {
                MessageBox.Show(this, ex.Message, Properties.Resources.MainWindow_InitCom_Error, MessageBoxButtons.OK);
            }

            if (Sl != null)
            {
                Sl.Stop();
                Sl.Dispose();
            }

            if (Sol != null)
            {
                Sol.Stop();
            }

            Program.TheMainWindow.Close();
        }

        /// <summary>
        /// Has the same signature as SetText, so TextOut can pass it to Invoke.
        /// </summary>
        private delegate void SetTextCallback(string text);

        #endregion

        #region Main

        /// <summary>
        /// InitCom runs first, so the listeners are already up while the user picks data sources in
        /// FicheChoices.
        /// </summary>
        private void MainWindowLoad(object sender, EventArgs e)
        {
            InitCom();

            //none of the servers are enabled, ask the user what 
            //data they want to use
            if (Properties.Settings.Default.HlsmEnabled == false && 
                Properties.Settings.Default.AriEnabled == false &&
                Properties.Settings.Default.AriWebEnabled == false && 
                Properties.Settings.Default.HondaEnabled == false && 
                Properties.Settings.Default.ArcticCatEnabled == false && 
                Properties.Settings.Default.BrpEnabled == false &&
                Properties.Settings.Default.SnaponWebEnabled == false &&
                Properties.Settings.Default.KawasakiEnabled == false &&
                Properties.Settings.Default.HondaCdEnabled == false &&
                Properties.Settings.Default.SnaponDesktopEnabled == false
                )
            {
                using (var fcForm = new FicheChoices())
                {
                    fcForm.ShowDialog();
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if(disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout: a File menu (Login, Logout, Exit), an Options menu (Set Fiche Finder, Trace On,
        /// Trace Off), the trace list box anchored to fill the area below the menu, and two IPWorks
        /// WS components added to components so that Dispose releases them.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainWindow));
            menuStrip1 = new System.Windows.Forms.MenuStrip();
            fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripMenuItem();
            exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            optionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            setFicheFinderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            traceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            traceOffToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            listBox1 = new System.Windows.Forms.ListBox();
            this.wsserver1 = new nsoftware.IPWorksWS.Wsserver(this.components);
            this.wsproxy1 = new nsoftware.IPWorksWS.Wsproxy(this.components);
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            fileToolStripMenuItem,
            optionsToolStripMenuItem,
            this.toolStripMenuItem1});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(660, 24);
            this.menuStrip1.TabIndex = 1;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem2,
            this.toolStripMenuItem3,
            exitToolStripMenuItem});
            fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            fileToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
            fileToolStripMenuItem.Text = "File";
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new System.Drawing.Size(112, 22);
            this.toolStripMenuItem2.Text = "Login";
            // 
            // toolStripMenuItem3
            // 
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            this.toolStripMenuItem3.Size = new System.Drawing.Size(112, 22);
            this.toolStripMenuItem3.Text = "Logout";
            // 
            // exitToolStripMenuItem
            // 
            exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            exitToolStripMenuItem.Size = new System.Drawing.Size(112, 22);
            exitToolStripMenuItem.Text = "Exit";
            exitToolStripMenuItem.Click += new System.EventHandler(ExitToolStripMenuItemClick);
            // 
            // optionsToolStripMenuItem
            // 
            optionsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            setFicheFinderToolStripMenuItem,
            traceToolStripMenuItem,
            traceOffToolStripMenuItem});
            optionsToolStripMenuItem.Name = "optionsToolStripMenuItem";
            optionsToolStripMenuItem.Size = new System.Drawing.Size(61, 20);
            optionsToolStripMenuItem.Text = "Options";
            // 
            // setFicheFinderToolStripMenuItem
            // 
            setFicheFinderToolStripMenuItem.Name = "setFicheFinderToolStripMenuItem";
            setFicheFinderToolStripMenuItem.Size = new System.Drawing.Size(157, 22);
            setFicheFinderToolStripMenuItem.Text = "Set Fiche Finder";
            setFicheFinderToolStripMenuItem.Click += new System.EventHandler(SetFicheFinderToolStripMenuItemClick);
            // 
            // traceToolStripMenuItem
            // 
            traceToolStripMenuItem.Name = "traceToolStripMenuItem";
            traceToolStripMenuItem.Size = new System.Drawing.Size(157, 22);
            traceToolStripMenuItem.Text = "Trace On";
            traceToolStripMenuItem.Click += new System.EventHandler(TraceToolStripMenuItemClick);
            // 
            // traceOffToolStripMenuItem
            // 
            traceOffToolStripMenuItem.Name = "traceOffToolStripMenuItem";
            traceOffToolStripMenuItem.Size = new System.Drawing.Size(157, 22);
            traceOffToolStripMenuItem.Text = "Trace Off";
            traceOffToolStripMenuItem.Click += new System.EventHandler(TraceOffToolStripMenuItemClick);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(12, 20);
            // 
            // listBox1
            // 
            listBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            listBox1.FormattingEnabled = true;
            listBox1.HorizontalScrollbar = true;
            listBox1.Location = new System.Drawing.Point(0, 27);
            listBox1.Name = "listBox1";
            listBox1.Size = new System.Drawing.Size(660, 303);
            listBox1.TabIndex = 2;
            // 
            // wsserver1
            // 
            this.wsserver1.About = "IP*Works! WS V9 [Build 6102]";
            // 
            // wsproxy1
            // 
            this.wsproxy1.About = "IP*Works! WS V9 [Build 6102]";
            // 
            // MainWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(660, 333);
            this.Controls.Add(listBox1);
            this.Controls.Add(this.menuStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "MainWindow";
            this.Text = "Prirero CALDATRA Microfiche Server";
            this.Load += new System.EventHandler(this.MainWindowLoad);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        #region Private

        private IContainer components = null;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripMenuItem exitToolStripMenuItem;
        private ToolStripMenuItem optionsToolStripMenuItem;
        private ToolStripMenuItem setFicheFinderToolStripMenuItem;
        private ListBox listBox1;
        private ToolStripMenuItem traceToolStripMenuItem;
        private ToolStripMenuItem traceOffToolStripMenuItem;
        private Wsserver wsserver1;
        private Wsproxy wsproxy1;
        private ToolStripMenuItem toolStripMenuItem1;
        private ToolStripMenuItem toolStripMenuItem2;
        private ToolStripMenuItem toolStripMenuItem3;
        #endregion
    }
}
