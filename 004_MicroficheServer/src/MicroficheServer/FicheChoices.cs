/*
 * Shows a fixed-size settings dialog with one row per parts catalog and fills it from
 * Settings.Default when it is built. Each row has a check box and may also have a program path
 * box, a Browse button and a port box. Browse puts a chosen .exe path into its row's box. OK
 * checks the port fields, then writes every field back to the settings and saves them. It also
 * copies the program paths into Program's static fields and warns when a listener-related value
 * has changed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MicroficheServer.Properties;

namespace MicroficheServer;

/// <summary>
/// Chooses the parts catalogs the dealer web app may use: a check box for each, the program that
/// Start runs, the Snap-on ports and the WebSocket port. OK checks and saves the settings; Cancel
/// keeps them as they were.
/// </summary>
public class FicheChoices : Form
{
    internal readonly CheckBox HlsmBox = new CheckBox { Text = "HLSM" };
    internal readonly CheckBox AriBox = new CheckBox { Text = "ARI Parts Smart - Desktop" };
    internal readonly CheckBox AriWebBox = new CheckBox { Text = "ARI Parts Smart - Web" };
    internal readonly CheckBox HondaBox = new CheckBox { Text = "Honda IN" };
    internal readonly CheckBox SnaponDesktopBox = new CheckBox { Text = "Snap-on Parts Manager Pro" };
    internal readonly CheckBox SnaponWebBox = new CheckBox { Text = "Snap-on Parts Manager Pro Web" };
    internal readonly TextBox HlsmPath = new TextBox();
    internal readonly TextBox AriPath = new TextBox();
    internal readonly TextBox HondaPath = new TextBox();
    internal readonly TextBox SnaponDesktopPath = new TextBox();
    internal readonly TextBox SnaponWebPath = new TextBox();
    internal readonly TextBox SnaponDesktopPort = new TextBox();
    internal readonly TextBox SnaponWebPort = new TextBox();
    internal readonly TextBox WsPort = new TextBox();
    internal readonly Button OkButton = new Button { Text = "OK" };
    internal readonly Button CancelButtonControl = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
    private readonly Button _hlsmBrowse = new Button { Text = "Browse..." };
    private readonly Button _ariBrowse = new Button { Text = "Browse..." };
    private readonly Button _hondaBrowse = new Button { Text = "Browse..." };
    private readonly Button _snaponDesktopBrowse = new Button { Text = "Browse..." };
    internal readonly OpenFileDialog OpenFile = new OpenFileDialog();

    public FicheChoices()
    {
        Text = "Set Fiche Finder";
        ClientSize = new Size(640, 330);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterScreen;
        // y is the top of the next row, and AddRow moves it down 40 per row, so after six rows the
        // WebSocket port line sits at 12 + 6 * 40 = 252.
        int y = 12;
        AddRow(HlsmBox, HlsmPath, _hlsmBrowse, null, ref y);
        AddRow(AriBox, AriPath, _ariBrowse, null, ref y);
        // The web ARI row is only a check box, with no path, Browse button or port.
        AddRow(AriWebBox, null, null, null, ref y);
        AddRow(HondaBox, HondaPath, _hondaBrowse, null, ref y);
        AddRow(SnaponDesktopBox, SnaponDesktopPath, _snaponDesktopBrowse, SnaponDesktopPort, ref y);
        // The Snap-on web row has a path and a port but no Browse button, so its path can only be
        // typed.
        AddRow(SnaponWebBox, SnaponWebPath, null, SnaponWebPort, ref y);
        Controls.Add(new Label { Text = "WebSocket port", Location = new Point(12, y + 4), AutoSize = true });
        WsPort.SetBounds(560, y, 68, 20);
        Controls.Add(WsPort);
        OkButton.SetBounds(472, 292, 75, 25);
        CancelButtonControl.SetBounds(553, 292, 75, 25);
        Controls.AddRange(new Control[] { OkButton, CancelButtonControl });
        AcceptButton = OkButton;
        CancelButton = CancelButtonControl;
        OkButton.Click += BtnOkClick;
        // All four Browse buttons share one handler, which finds its target box by comparing the
        // sender.
        foreach (var browse in new[] { _hlsmBrowse, _ariBrowse, _hondaBrowse, _snaponDesktopBrowse })
        {
            browse.Click += BrowseClick;
        }

        // The fields are loaded from the saved settings each time the dialog is built, so
        // reopening it shows the last saved values.
        var settings = Settings.Default;
        HlsmBox.Checked = settings.HlsmEnabled;
        AriBox.Checked = settings.AriEnabled;
        AriWebBox.Checked = settings.AriWebEnabled;
        HondaBox.Checked = settings.HondaCdEnabled;
        SnaponDesktopBox.Checked = settings.SnaponDesktopEnabled;
        SnaponWebBox.Checked = settings.SnaponWebEnabled;
        HlsmPath.Text = settings.HlsmFichePath;
        AriPath.Text = settings.AriFichePath;
        HondaPath.Text = settings.HondaFichePath;
        SnaponDesktopPath.Text = settings.SnapOnFicheDesktopPath;
        SnaponWebPath.Text = settings.SnapOnFicheWebPath;
        SnaponDesktopPort.Text = settings.SnaponDesktopPort;
        SnaponWebPort.Text = settings.SnaponWebPort;
        WsPort.Text = settings.WsPortNo;
    }

    /// <summary>
    /// Lays out one row at y. A null argument skips that part. The path box widens from 220 to 300
    /// when there is no Browse button, so that it fills the space.
    /// </summary>
    private void AddRow(CheckBox box, TextBox path, Button browse, TextBox port, ref int y)
    {
        box.SetBounds(12, y, 220, 22);
        Controls.Add(box);
        if (path != null)
        {
            path.SetBounds(236, y, browse != null ? 220 : 300, 20);
            Controls.Add(path);
        }
        if (browse != null)
        {
            browse.SetBounds(460, y - 1, 80, 23);
            Controls.Add(browse);
        }
        if (port != null)
        {
            Controls.Add(new Label { Text = "Port", Location = new Point(545, y + 4), AutoSize = true });
            port.SetBounds(580, y, 48, 20);
            Controls.Add(port);
        }
        y += 40;
    }

    private void BrowseClick(object sender, EventArgs e)
    {
        TextBox target;
        // The sender is matched by reference against the four private buttons. Any other sender
        // shows a message and returns without opening the file dialog.
        if (sender == _hlsmBrowse) target = HlsmPath;
        else if (sender == _ariBrowse) target = AriPath;
        else if (sender == _hondaBrowse) target = HondaPath;
        else if (sender == _snaponDesktopBrowse) target = SnaponDesktopPath;
        else
        {
            MessageBox.Show(this, Resources.FicheFinder_button1_Click_Ouch_should_not_be_here_at_all);
            return;
        }
        // The path changes only when the file dialog returns OK. Any exception is shown with its
        // message and does not leave the handler.
        try
        {
            OpenFile.Filter = Resources.FicheFinder_button1_Click_exe_files____exe____exe;
            if (OpenFile.ShowDialog(this) == DialogResult.OK)
            {
                target.Text = OpenFile.FileName;
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, Resources.FicheFinder_button1_Click_Error__Could_not_read_file_from_disk__Original_error__ + ex.Message);
        }
    }

    /// <summary>
    /// Accepts only whole numbers from 1 to 65535. "0", "65536" and "" fail, while "080" parses to
    /// 80 and passes.
    /// </summary>
    private static bool IsPort(string text)
    {
        return int.TryParse(text, out int port) && port > 0 && port <= 65535;
    }

    private void BtnOkClick(object sender, EventArgs e)
    {
        // A Snap-on port is checked only while its box is ticked, so an unticked row may hold any
        // text. On failure the dialog stays open and nothing is saved.
        if ((SnaponDesktopBox.Checked && !IsPort(SnaponDesktopPort.Text)) || (SnaponWebBox.Checked && !IsPort(SnaponWebPort.Text)))
        {
            MessageBox.Show(this, Resources.FicheChoices_BtnOkClick_Must_enter_a_port_value_for_snapon,
                Resources.FicheChoices_BtnOkClick_Error_Port_Value_Required, MessageBoxButtons.OK);
            return;
        }
        // The WebSocket port is always required, whatever is ticked.
        if (!IsPort(WsPort.Text))
        {
            MessageBox.Show(this, Resources.FicheChoices_BtnOkClick_Error_Port_Value_Required,
                Resources.FicheChoices_BtnOkClick_Error_Port_Value_Required, MessageBoxButtons.OK);
            return;
        }

        // The restart test has to read the saved values before the assignments below overwrite
        // them. For example, changing WsPort from 8080 to 8081 sets restart to true.
        var settings = Settings.Default;
        // The listeners bind their ports at start, so a change there needs a restart.
        bool restart = settings.SnaponDesktopEnabled != SnaponDesktopBox.Checked || settings.SnaponWebEnabled != SnaponWebBox.Checked ||
                       settings.SnaponDesktopPort != SnaponDesktopPort.Text || settings.SnaponWebPort != SnaponWebPort.Text ||
                       settings.WsPortNo != WsPort.Text;
        // Every field is written, changed or not, and Save persists them all together.
        settings.HlsmEnabled = HlsmBox.Checked;
        settings.AriEnabled = AriBox.Checked;
        settings.AriWebEnabled = AriWebBox.Checked;
        settings.HondaCdEnabled = HondaBox.Checked;
        settings.SnaponDesktopEnabled = SnaponDesktopBox.Checked;
        settings.SnaponWebEnabled = SnaponWebBox.Checked;
        settings.HlsmFichePath = HlsmPath.Text;
        settings.AriFichePath = AriPath.Text;
        settings.HondaFichePath = HondaPath.Text;
        settings.SnapOnFicheDesktopPath = SnaponDesktopPath.Text;
        settings.SnapOnFicheWebPath = SnaponWebPath.Text;
        settings.SnaponDesktopPort = SnaponDesktopPort.Text;
        settings.SnaponWebPort = SnaponWebPort.Text;
        settings.WsPortNo = WsPort.Text;
        settings.Save();
        // Start reads the program paths from Program, so the new ones take effect at once.
        Program.Hlsmpath = settings.HlsmFichePath;
        Program.AriPath = settings.AriFichePath;
        Program.HondaPath = settings.HondaFichePath;
        Program.SnapOnDesktopPath = settings.SnapOnFicheDesktopPath;
        Program.SnapOnWebPath = settings.SnapOnFicheWebPath;
        // The warning is skipped while Program.TheMainWindow is null.
        if (restart && Program.TheMainWindow != null)
        {
            MessageBox.Show(this, Resources.FicheChoices_BtnOkClick_Application_restart_may_be_required, Text, MessageBoxButtons.OK);
        }
        // Setting OK before Close lets ShowDialog callers tell a save from Cancel, which closes
        // through its own DialogResult without running this handler.
        DialogResult = DialogResult.OK;
        Close();
    }
}
