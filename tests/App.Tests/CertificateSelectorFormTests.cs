using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using App.Values;
using TestHarness;
using Xunit;

namespace App.Tests
{
    public class CertificateSelectorFormTests : IClassFixture<CertificateFixture>
    {
        private readonly CertificateFixture certificate;

        public CertificateSelectorFormTests(CertificateFixture certificate)
        {
            this.certificate = certificate;
        }

        /// <summary>The form with its controls in reach of the test.</summary>
        private sealed class Selector : CertificateSelectorForm
        {
            public ListView UserList => userCertList;
            public ListView PfxList => pfxCertList;
            public TextBox PfxPassword => pfxPasswordBox;
            public TextBox PemKey => pemKeyText;
            public Button Ok => okButton;
            public CertificateEntry Selected => GetSelectedCertificate();
            public void Restore(CertificateEntry saved) => SetSelectedCertificate(saved);
            public void OpenPfx(string password)
            {
                mainTabs.SelectedTab = pfxTab;
                pfxPasswordBox.Text = password;
                pfxOpenButton.PerformClick();
            }
            public void OpenPem(string path)
            {
                mainTabs.SelectedTab = pemTab;
                pemPathBox.Text = path;
                pemOpenButton.PerformClick();
            }
        }

        /// <summary>Runs the form on its own UI thread and calls work on that thread.</summary>
        private static void WithForm(Action<Selector> work)
        {
            Selector form = null;
            Exception failure = null;
            var ui = new Thread(() =>
            {
                form = new Selector();
                form.Shown += (s, e) =>
                {
                    try { work(form); } catch (Exception ex) { failure = ex; }
                    form.Close();
                };
                Application.Run(form);
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            Assert.True(ui.Join(60000));
            if (failure != null) throw new Exception(failure.Message, failure);
        }

        [Fact]
        public void UserStoreListsTheCertificateAndOkIsEnabled()
        {
            WithForm(form =>
            {
                var item = form.UserList.Items.Cast<ListViewItem>().First(i => i.Text == "*.fiche-server.example");
                Assert.Equal("*.fiche-server.example", item.SubItems[1].Text);
                Assert.True(DateTime.Parse(item.SubItems[2].Text) > DateTime.Now.AddYears(2));
                Assert.True(form.Ok.Enabled);
            });
        }

        [Fact]
        public void ASavedCertificateIsSelectedInItsOwnStore()
        {
            // A second certificate, in a user store after "MY" in the list.
            var cer = Path.Combine(Repo.NewWorkDir(), "second.cer");
            using (var openssl = Process.Start(new ProcessStartInfo("openssl", "req -x509 -newkey rsa:2048 -nodes -keyout /dev/null -outform DER -out \"" + cer +
                "\" -days 30 -subj /CN=second.fiche-server.example") { UseShellExecute = false, RedirectStandardError = true }))
            {
                openssl.StandardError.ReadToEnd();
                openssl.WaitForExit();
            }
            var second = new X509Certificate2(cer);
            var store = new X509Store(StoreName.TrustedPeople, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Add(second);
            try
            {
                var saved = new CertificateEntry(0, "", ByteConverter.ToBytes("TrustedPeople"), Convert.ToBase64String(second.RawData));
                WithForm(form =>
                {
                    form.Restore(saved);
                    Assert.Equal("second.fiche-server.example", form.Selected.GetSubject());
                });
            }
            finally
            {
                store.Remove(second);
                store.Close();
            }
        }

        [Fact]
        public void PfxAndPemFilesOpen()
        {
            WithForm(form =>
            {
                // Open asks for the file; a wrong password asks for it again.
                var answers = Task.Run(() =>
                    MonoRun.CloseWindow("Open", 20, Path.Combine(certificate.Folder, "fiche-server.pfx")) &&
                    MonoRun.CloseWindow("Enter Password", 20, "fiche"));
                form.OpenPfx("wrong");
                Assert.True(answers.Result);
                Assert.Equal("*.fiche-server.example", form.PfxList.Items[0].Text);
                Assert.Equal("fiche", form.PfxPassword.Text);
                Assert.True(form.Ok.Enabled);

                form.OpenPem(Path.Combine(certificate.Folder, "fiche-server.pem"));
                Assert.StartsWith("-----BEGIN PRIVATE KEY-----", form.PemKey.Text);
                Assert.Contains("-----BEGIN CERTIFICATE-----", form.PemKey.Text);
            });
        }
    }
}
