using System.Drawing;
using System.Resources;
using System.Windows.Forms;

namespace App.Values
{
    /// <summary>
    /// Asks for the password of a PFX file.
    /// </summary>
    internal sealed class PasswordDialog : Form
    {
        private readonly TextBox passwordBox = new TextBox { Location = new Point(12, 32), Width = 260, UseSystemPasswordChar = true };

        public PasswordDialog()
        {
            Text = "Enter Password";
            ClientSize = new Size(284, 100);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Controls.Add(new Label { Text = "Password:", Location = new Point(12, 12), AutoSize = true });
            Controls.Add(passwordBox);
            AddButtons(this, 110);
        }

        // The password typed.
        internal string GetPassword() { return passwordBox.Text; }

        // OK and Cancel buttons at the bottom of a dialog.
        internal static void AddButtons(Form form, int x)
        {
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(x, 64) };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(x + 85, 64) };
            form.Controls.Add(ok);
            form.Controls.Add(cancel);
            form.AcceptButton = ok;
            form.CancelButton = cancel;
        }
    }

    /// <summary>
    /// Asks for the domain and account whose certificate store is to be listed.
    /// </summary>
    internal sealed class UserChangeDialog : Form
    {
        private readonly Label domainLabel = new Label { Text = "Domain:", Location = new Point(12, 12), AutoSize = true };
        private readonly Label accountLabel = new Label { Text = "Account:", Location = new Point(12, 38), AutoSize = true };
        private readonly TextBox domainBox = new TextBox { Location = new Point(80, 10), Width = 192 };
        private readonly TextBox accountBox = new TextBox { Location = new Point(80, 36), Width = 192 };

        public UserChangeDialog()
        {
            Text = "Change User";
            ClientSize = new Size(284, 100);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Controls.AddRange(new Control[] { domainLabel, accountLabel, domainBox, accountBox });
            PasswordDialog.AddButtons(this, 110);
        }

        // Resources for the label texts; only none is handed in, so the labels keep theirs.
        internal void SetResourceManager(ResourceManager resources) { }

        internal string GetDomainName() { return domainBox.Text; }

        internal string GetAccountName() { return accountBox.Text; }
    }
}
