// Stand-in for the Windows certificate picker (X509Certificate2UI in System.Security), which
// Mono does not implement. It is compiled into the libraries only where the build is not on
// Windows, so Windows keeps its own picker. A plain dialog lists the certificates; OK returns
// the chosen ones, Cancel or closing returns an empty collection.
using System.Windows.Forms;

namespace System.Security.Cryptography.X509Certificates
{
    internal static class X509Certificate2UI
    {
        public static X509Certificate2Collection SelectFromCollection(X509Certificate2Collection certificates, string title, string message, X509SelectionFlag selectionFlag)
        {
            return SelectFromCollection(certificates, title, message, selectionFlag, IntPtr.Zero);
        }

        public static X509Certificate2Collection SelectFromCollection(X509Certificate2Collection certificates, string title, string message, X509SelectionFlag selectionFlag, IntPtr hwndParent)
        {
            X509Certificate2Collection chosen = new X509Certificate2Collection();
            using (Form dialog = new Form())
            {
                Label prompt = new Label { Text = message, Dock = DockStyle.Top, Height = 30 };
                ListBox list = new ListBox { Dock = DockStyle.Fill, HorizontalScrollbar = true };
                list.SelectionMode = selectionFlag == X509SelectionFlag.MultiSelection ? SelectionMode.MultiExtended : SelectionMode.One;
                foreach (X509Certificate2 certificate in certificates)
                    list.Items.Add(certificate.GetNameInfo(X509NameType.SimpleName, false) + "  (issued by " + certificate.GetNameInfo(X509NameType.SimpleName, true) + ", valid to " + certificate.NotAfter.ToShortDateString() + ")");
                if (list.Items.Count > 0)
                    list.SelectedIndex = 0;
                FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 35, FlowDirection = FlowDirection.RightToLeft };
                Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
                buttons.Controls.AddRange(new Control[] { cancel, ok });
                dialog.Controls.AddRange(new Control[] { list, prompt, buttons });
                dialog.Text = title;
                dialog.ClientSize = new Drawing.Size(480, 260);
                dialog.StartPosition = FormStartPosition.CenterScreen;
                dialog.AcceptButton = ok;
                dialog.CancelButton = cancel;
                if (dialog.ShowDialog(Control.FromHandle(hwndParent)) == DialogResult.OK)
                    foreach (int index in list.SelectedIndices)
                        chosen.Add(certificates[index]);
            }
            return chosen;
        }
    }
}
