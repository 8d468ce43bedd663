// Stand-in for Windows' certificate dialogs (X509Certificate2UI), which Mono does not implement:
// the two members ZalroRio calls, in Windows Forms. ZalroRio.csproj compiles it into the library
// off Windows only, where it takes the place of the framework's class.
using System.Linq;
using System.Windows.Forms;

namespace System.Security.Cryptography.X509Certificates
{
    /// <summary>
    /// Internal here, whereas the framework's X509Certificate2UI is a public static class, so only
    /// code in the same assembly can call this one.
    /// </summary>
    internal static class X509Certificate2UI
    {
        /// <summary>
        /// A modal dialog with the certificate's subject, issuer, serial, validity and thumbprint.
        /// </summary>
        public static void DisplayCertificate(X509Certificate2 certificate)
        {
            // Windows shows its standard certificate dialog with general, details and
            // certification-path pages. This stub shows only these six fields as read-only text
            // with an OK button.
            using (var form = NewForm("Certificate"))
            {
                var details = new TextBox
                {
                    Name = "details", Multiline = true, ReadOnly = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Vertical,
                    Text = string.Join(Environment.NewLine,
                        "Subject: " + certificate.Subject,
                        "Issuer: " + certificate.Issuer,
                        "Serial number: " + certificate.SerialNumber,
                        "Valid from: " + certificate.NotBefore,
                        "Valid to: " + certificate.NotAfter,
                        "Thumbprint: " + certificate.Thumbprint)
                };
                form.Controls.Add(details);
                AddButtons(form, false);
                form.ShowDialog();
            }
        }

        /// <summary>
        /// A modal list of the certificates; OK returns the chosen ones, cancel none.
        /// </summary>
        public static X509Certificate2Collection SelectFromCollection(X509Certificate2Collection certificates, string title, string message, X509SelectionFlag selectionFlag)
        {
            using (var form = NewForm(title))
            {
                var list = new ListView
                {
                    Name = "certificates", View = View.Details, FullRowSelect = true, HideSelection = false, Dock = DockStyle.Fill,
                    MultiSelect = selectionFlag == X509SelectionFlag.MultiSelection
                };
                list.Columns.Add("Issued to", 180);
                list.Columns.Add("Issued by", 180);
                list.Columns.Add("Valid to", 120);
                foreach (var certificate in certificates)
                {
                    list.Items.Add(new ListViewItem(new[] { certificate.GetNameInfo(X509NameType.SimpleName, false), certificate.GetNameInfo(X509NameType.SimpleName, true), certificate.NotAfter.ToShortDateString() }) { Tag = certificate });
                }
                form.Controls.Add(list);
                form.Controls.Add(new Label { Name = "message", Text = message, Dock = DockStyle.Top, Height = 30 });
                AddButtons(form, true);

                var chosen = new X509Certificate2Collection();
                if (form.ShowDialog() == DialogResult.OK)
                    chosen.AddRange(list.SelectedItems.Cast<ListViewItem>().Select(item => (X509Certificate2)item.Tag).ToArray());
                return chosen;
            }
        }

        private static Form NewForm(string title)
        {
            return new Form { Text = title, Width = 520, Height = 300, StartPosition = FormStartPosition.CenterScreen, MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false };
        }

        private static void AddButtons(Form form, bool withCancel)
        {
            var panel = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            var ok = new Button { Name = "ok", Text = "OK", DialogResult = DialogResult.OK };
            form.AcceptButton = ok;
            if (withCancel)
            {
                var cancel = new Button { Name = "cancel", Text = "Cancel", DialogResult = DialogResult.Cancel };
                form.CancelButton = cancel;
                panel.Controls.Add(cancel);
            }
            panel.Controls.Add(ok);
            form.Controls.Add(panel);
        }
    }
}
