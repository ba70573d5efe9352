/*
 * Starts a single-instance desktop server. On a ClickOnce first run it copies the Start menu
 * shortcut into the Startup folder, then a named mutex stops a second copy from continuing. After
 * carrying settings over from an earlier version, it shows the FicheChoices dialog if nothing is
 * configured. It then copies the saved paths and port into static fields, creates the PolicyServer
 * and runs MainWindow until it closes. Main fills these static fields before MainWindow exists, so
 * the window and later code can read them.
 */
using System;
using System.Deployment.Application;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace MicroficheServer;

internal static class Program
{
    /// <summary>
    /// Shared application state. These fields stay null (false for Shutingdown) until Main assigns
    /// them from settings just before the main window is built.
    /// </summary>
    public static MainWindow TheMainWindow;
    public static string AriPath;
    public static string Hlsmpath;
    public static string SnapOnDesktopPath;
    public static string SnapOnWebPath;
    public static string HondaPath;
    public static string WsPortNo;
    public static bool Shutingdown;
    private static PolicyServer _ps;

    internal static PolicyServer Ps
    {
        get => _ps;
        set => _ps = value;
    }

    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    [STAThread]
    private static void Main()
    {
        if (ApplicationDeployment.IsNetworkDeployed)
            if (ApplicationDeployment.CurrentDeployment.IsFirstRun)
                AddShortcutToStartupGroup();
        // The mutex is created already owned. isNew is false when another process holds this name,
        // so a second launch returns here before any UI appears.
        var mutex = new Mutex(true, "{3eff6e27-5320-4004-9e2d-209d74f2420d}", out bool isNew);
        if (!isNew)
        {
            return;
        }

        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        // Carries saved settings over from the previous deployed version, so an update does not
        // look unconfigured and prompt again. Only once per version: later starts keep what this
        // version has saved.
        if (Properties.Settings.Default.UpgradeRequired)
        {
            Properties.Settings.Default.Upgrade();
            Properties.Settings.Default.UpgradeRequired = false;
            Properties.Settings.Default.Save();
        }
        // The setup dialog appears only when every enabled flag checked here is false and no port
        // is saved. The paths and port are read after the dialog closes.
        if (!Properties.Settings.Default.HlsmEnabled && !Properties.Settings.Default.AriEnabled &&
            !Properties.Settings.Default.AriWebEnabled && !Properties.Settings.Default.HondaEnabled
            && !Properties.Settings.Default.ArcticCatEnabled && !Properties.Settings.Default.BrpEnabled
            && !Properties.Settings.Default.SnaponWebEnabled && !Properties.Settings.Default.SnaponDesktopEnabled
            && !Properties.Settings.Default.KawasakiEnabled && !Properties.Settings.Default.HondaCdEnabled
            && !Properties.Settings.Default.HlsmEnabled && !Properties.Settings.Default.AriEnabled
            && !Properties.Settings.Default.SnaponDesktopEnabled && string.IsNullOrEmpty(Properties.Settings.Default.WsPortNo))
        {
            using var fc = new FicheChoices();
            fc.ShowDialog();
        }

        Hlsmpath = Properties.Settings.Default.HlsmFichePath;
        SnapOnDesktopPath = Properties.Settings.Default.SnapOnFicheDesktopPath;
        SnapOnWebPath = Properties.Settings.Default.SnapOnFicheWebPath;
        AriPath = Properties.Settings.Default.AriFichePath;
        HondaPath = Properties.Settings.Default.HondaFichePath;
        WsPortNo = Properties.Settings.Default.WsPortNo;
        Ps = new PolicyServer();
        TheMainWindow = new MainWindow();
        Shutingdown = false;
        Application.Run(TheMainWindow);
        // Keeps the mutex reachable until Run returns, so the garbage collector cannot reclaim it
        // and free the name while the window is still open.
        GC.KeepAlive(mutex);
        Application.Exit();
    }

    /// <summary>
    /// Copies the ClickOnce shortcut to the Startup program group so that it is launched at startup.
    /// </summary>
    public static void AddShortcutToStartupGroup()
    {
        // This code should only run if the application is network deployed, 
        // for example via ClickOnce.
        if (ApplicationDeployment.IsNetworkDeployed && ApplicationDeployment.CurrentDeployment.IsFirstRun)
        {
            Assembly code = Assembly.GetExecutingAssembly();
            string company = string.Empty;
            string description = string.Empty;
            if (Attribute.IsDefined(code, typeof(AssemblyCompanyAttribute)))
            {
                var ascompany = (AssemblyCompanyAttribute)Attribute.GetCustomAttribute(
                    code, typeof(AssemblyCompanyAttribute));
                company = ascompany.Company;
            }

            if (Attribute.IsDefined(code, typeof(AssemblyDescriptionAttribute)))
            {
                var asdescription = (AssemblyDescriptionAttribute)Attribute.GetCustomAttribute(
                    code, typeof(AssemblyDescriptionAttribute));
                description = asdescription.Description;
            }

            // Both attribute values are needed because the source is
            // Programs\company\description.appref-ms. For company C and description D,
            // Programs\C\D.appref-ms is copied to Startup\D.appref-ms. If either attribute is
            // missing or empty, nothing is copied.
            if (company != string.Empty && description != string.Empty)
            {
                string shortcutName = Environment.GetFolderPath(Environment.SpecialFolder.Startup);
                shortcutName = Path.Combine(shortcutName, description) + ".appref-ms";
                // If a startup shortcut already exists it is left as is. File.Copy without
                // overwrite would throw when the target is already there.
                if (!File.Exists(shortcutName))
                {
                    string shortcutSource = Environment.GetFolderPath(Environment.SpecialFolder.Programs);
                    string shortcutomsdir = Path.Combine(shortcutSource, company);
                    shortcutSource = Path.Combine(shortcutomsdir, description) + ".appref-ms";
                    File.Copy(shortcutSource, shortcutName);
                }
            }
        }
    }
}
