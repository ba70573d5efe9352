using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace MicroficheServer;

/// <summary>
/// Asks which dealer web app tab receives the pick tickets when more than one is open.
/// Selectedvalue is the chosen tab's connection id, null when cancelled.
/// </summary>
public class ChooseTabOfDms : Form
{
    private readonly ListBox _tabs = new ListBox { Location = new Point(12, 32), Size = new Size(300, 120), DisplayMember = "TabName" };

    public ChooseTabOfDms(List<ConnectionInformation> dms, IEnumerable<FicheData> ficheDatas)
    {
        FicheDatas = ficheDatas;
        Text = "Choose the tab for the pick ticket";
        ClientSize = new Size(324, 200);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterParent;
        foreach (var tab in dms)
        {
            _tabs.Items.Add(tab);
        }
        _tabs.SelectedIndex = 0;
        var ok = new Button { Text = "OK", Location = new Point(156, 164) };
        var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(237, 164) };
        // The choice is kept before the dialog closes, so that Closed sees it.
        ok.Click += (s, e) =>
        {
            Selectedvalue = (_tabs.SelectedItem as ConnectionInformation)?.ConnectionId;
            DialogResult = DialogResult.OK;
        };
        _tabs.DoubleClick += (s, e) => ok.PerformClick();
        Controls.Add(new Label { Text = "Send the pick ticket to:", Location = new Point(12, 12), AutoSize = true });
        Controls.AddRange(new Control[] { _tabs, ok, cancel });
        AcceptButton = ok;
        CancelButton = cancel;
    }

    public IEnumerable<FicheData> FicheDatas { get; }

    public string CallerConnection { get; set; }

    public string Selectedvalue { get; private set; }
}
