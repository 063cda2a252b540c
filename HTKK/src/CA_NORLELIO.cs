using System;
using System.Drawing;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace CA
{
    /// <summary>
    /// The user's signing certificate (CA): chosen from the certificates with a private key in the
    /// current user's personal store, the tax code it was issued to (the "MST:" value of its
    /// subject) and whether it is in date.
    /// </summary>
    public class CA_NORLELIO
    {
        /// <summary>
        /// Lets the user choose a certificate that has a private key from CurrentUser\My. Returns
        /// null when the user cancels or the store holds none.
        /// </summary>
        public static X509Certificate2 GetCertificate()
        {
            X509Certificate2Collection certs = new X509Certificate2Collection();
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            try
            {
                foreach (X509Certificate2 cert in store.Certificates)
                {
                    if (cert.HasPrivateKey)
                        certs.Add(cert);
                }
            }
            finally
            {
                store.Close();
            }
            if (certs.Count == 0)
            {
                MessageBox.Show("Không tìm thấy chứng thư số. Hãy kiểm tra lại.", "Thông báo");
                return null;
            }

            using (Form frm = new Form())
            using (ListView lv = new ListView())
            using (Button btnOk = new Button())
            using (Button btnCancel = new Button())
            {
                frm.Text = "Chọn chứng thư số";
                frm.Name = "frmChonCA";
                frm.StartPosition = FormStartPosition.CenterScreen;
                frm.ClientSize = new Size(620, 300);
                frm.MinimizeBox = false;
                frm.MaximizeBox = false;
                lv.Name = "lvCA";
                lv.View = View.Details;
                lv.FullRowSelect = true;
                lv.MultiSelect = false;
                lv.HideSelection = false;
                lv.SetBounds(8, 8, 604, 246);
                lv.Columns.Add("Cấp cho", 260);
                lv.Columns.Add("Cấp bởi", 200);
                lv.Columns.Add("Hiệu lực đến", 120);
                foreach (X509Certificate2 cert in certs)
                {
                    ListViewItem item = new ListViewItem(new[] { cert.GetNameInfo(X509NameType.SimpleName, false), cert.GetNameInfo(X509NameType.SimpleName, true), cert.NotAfter.ToString("dd/MM/yyyy") });
                    item.Tag = cert;
                    lv.Items.Add(item);
                }
                lv.Items[0].Selected = true;
                btnOk.Text = "Đồng ý";
                btnOk.Name = "btnDongY";
                btnOk.DialogResult = DialogResult.OK;
                btnOk.SetBounds(430, 264, 85, 26);
                btnCancel.Text = "Đóng";
                btnCancel.Name = "btnDong";
                btnCancel.DialogResult = DialogResult.Cancel;
                btnCancel.SetBounds(525, 264, 85, 26);
                lv.DoubleClick += (s, e) => { frm.DialogResult = DialogResult.OK; };
                frm.Controls.Add(lv);
                frm.Controls.Add(btnOk);
                frm.Controls.Add(btnCancel);
                frm.AcceptButton = btnOk;
                frm.CancelButton = btnCancel;
                if (frm.ShowDialog() != DialogResult.OK || lv.SelectedItems.Count == 0)
                    return null;
                return (X509Certificate2)lv.SelectedItems[0].Tag;
            }
        }

        /// <summary>
        /// The tax code in the certificate's subject, written "MST:0101234567" (in the UID, CN or
        /// OU part); empty when it carries none.
        /// </summary>
        public static string GetMaSoThueOfCA(X509Certificate2 cert)
        {
            string subject = cert.Subject;
            int start = subject.IndexOf("MST:", StringComparison.OrdinalIgnoreCase);
            if (start < 0)
                return string.Empty;
            start += 4;
            int end = start;
            while (end < subject.Length && (char.IsLetterOrDigit(subject[end]) || subject[end] == '-'))
                end++;
            return subject.Substring(start, end - start);
        }

        /// <summary>Whether the certificate is valid on the given date.</summary>
        public static bool CheckValidDate(X509Certificate2 cert, DateTime date)
        {
            return cert.NotBefore <= date && date <= cert.NotAfter;
        }
    }
}
