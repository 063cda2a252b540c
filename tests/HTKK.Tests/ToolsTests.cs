/*
 * Tests for the program's tools, each run against a fresh install with one taxpayer. Backup and
 * restore go through the main window's tools menu; conversion and signing call the WinDoWorkEvent
 * methods directly. Each tool shows modal dialogs that block the call. WithDialogs answers them
 * from a timer, one window per tick, in the order they appear. The signing tests generate
 * certificates with BouncyCastle, save them as PFX files in the install, add them to the current
 * user's personal store, and remove them in finally blocks, where the working folder is also
 * restored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using Ionic.Zip;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using TAX.HTKK.Utilities.Entity;
using Xunit;

namespace HTKK.Tests
{
    // The tools of the program: back up and restore the data, convert old data, sign an export.
    // They change the working folder, so they share its collection.
    [Collection("WorkingFolder")]
    [CloseForms]
    public class ToolsTests
    {
        /// <summary>
        /// This is the install's taxpayer. A certificate issued to this code is accepted, and one
        /// issued to another code is refused.
        /// </summary>
        private const string Mst = "0101234567";

        /// <summary>An install root in a temp folder with the shipped menu and templates; the working folder is its Project folder.</summary>
        private static string MakeInstall(string name)
        {
            return TestInstall.Make(name, Mst);
        }

        /// <summary>
        /// Runs the action; each window it opens is handed to answer (which closes it), in order.
        /// Returns the windows. A step that fails (answer throws, or its window is still open two
        /// seconds later) closes its window, so no dialog waits forever; the failure is thrown
        /// once the action ends.
        /// </summary>
        private static List<Form> WithDialogs(Action action, Action<Form> answer)
        {
            // The windows answered, in the order they appeared; this is also the return value.
            var seen = new List<Form>();
            // Windows open before the action, such as the main window in the backup test, are
            // never answered.
            var before = Application.OpenForms.Cast<Form>().ToList();
            // When each window was answered, used for the two-second check.
            var answered = new Dictionary<Form, DateTime>();
            // Only the first failure is kept; the ?? assignments below drop any later ones.
            Exception failed = null;
            // A WinForms timer ticks through the message loop, which keeps running inside a modal
            // dialog. That is how the dialogs are reached while action() is still blocked.
            using (Timer timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    // The list is copied because closing a form changes Application.OpenForms.
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        if (!form.Visible || before.Contains(form)) continue;
                        if (seen.Contains(form))
                        {
                            // Example: a window answered at 0 s and still visible at 1.5 s is
                            // skipped; at about 2.05 s it is recorded as the failure and closed.
                            if (DateTime.Now - answered[form] < TimeSpan.FromSeconds(2)) continue;
                            failed = failed ?? new Exception("Window left open: " + form.Name + " " + form.Text);
                            form.Close();
                            // Each tick handles at most one window, so the next window waits for
                            // the next tick.
                            return;
                        }
                        seen.Add(form);
                        answered[form] = DateTime.Now;
                        // Answered after the tick: a dialog the answer opens (a message) then
                        // gets its own tick (Mono fires no tick while one runs).
                        form.BeginInvoke(() =>
                        {
                            // Closing the window after a failed answer lets its modal loop return,
                            // so the action can end and the failure can be thrown.
                            try { answer(form); }
                            catch (Exception ex) { failed = failed ?? ex; form.Close(); }
                        });
                        return;
                    }
                };
                timer.Start();
                // This runs synchronously; every dialog it opens is handled by ticks while it
                // runs.
                action();
            }
            // The throw comes after the using block has disposed the timer, so no tick runs into
            // the test's next steps.
            if (failed != null) throw failed;
            return seen;
        }

        [Fact]
        public void DataFolderIsBackedUpAndRestored()
        {
            string cwd = Environment.CurrentDirectory;
            try
            {
                string root = MakeInstall("htkk_tools_backup");
                string dataFile = Path.Combine(root, "DataFiles", Mst, "02_TNDN_Q012024_250.xml");
                // Version 1 is the content the backup should keep.
                File.WriteAllText(dataFile, "<Sections Version=\"1\"/>");
                string zip = Path.Combine(root, "backup.zip");

                // Through the main window's tools menu: the file dialog, then the message.
                using (frmHTKKSystems main = new frmHTKKSystems())
                {
                    main.Show();
                    ToolStripMenuItem tools = main.MainMenuStrip.Items.OfType<ToolStripMenuItem>().Single(i => i.Name == "mnuCongCu");
                    int step = 0;
                    // Both tools share step. Even answers (0, 2) are the file dialogs and get the
                    // zip path; odd ones (1, 3) are the messages and are closed.
                    Action<Form> answer = f => { if (step++ % 2 == 0) ChooseFile(f, zip); else f.Close(); };
                    WithDialogs(tools.DropDownItems["mnuSaoLuu"].PerformClick, answer);
                    // The file is changed after the backup, so the restore has something visible
                    // to undo.
                    File.WriteAllText(dataFile, "<Sections Version=\"2\"/>");
                    WithDialogs(tools.DropDownItems["mnuKhoiPhuc"].PerformClick, answer);
                }

                // Getting Version 1 back shows that the restore replaced the file with the copy
                // from the zip.
                Assert.Equal("<Sections Version=\"1\"/>", File.ReadAllText(dataFile));
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }
        }

        [Fact]
        public void OldDataFileIsConvertedToTheCurrentTemplate()
        {
            string cwd = Environment.CurrentDirectory;
            try
            {
                string root = MakeInstall("htkk_tools_convert");
                // The menu document and app version are set directly because no main window is
                // created here. The version is checked on the converted file below.
                WinSettings.xmlDocMenu = new XmlDataDocument();
                WinSettings.xmlDocMenu.Load("Menu.xml");
                WinSettings.VersionApp = "1.0.0";
                // The old 02/TNDN kept ct28 at AW_60; ct29 (AW_65) is where it was.
                File.WriteAllText("ConverDataFile.xml", "<Root><Map DataFileOld=\"02_TNDN\" DataFile=\"02_TNDN\" CELL_NEW=\"AW_64\" CELL_OLD=\"AW_60\"/></Root>");
                string zip = Path.Combine(root, "old.zip");
                using (ZipFile old = new ZipFile())
                {
                    // The entry sits in a folder named after the tax code, the same layout as
                    // DataFiles.
                    old.AddEntry(Mst + "/02_TNDN_Q012024.xml", "<Sections><Section Dynamic=\"0\"><Cells>"
                        + "<Cell CellID=\"AW_60\" Value=\"125000000\"/><Cell CellID=\"AW_65\" Value=\"4730000\"/></Cells></Section></Sections>");
                    old.Save(zip);
                }

                // Every window is closed as soon as it opens; the test expects exactly one.
                List<Form> shown = WithDialogs(() => WinDoWorkEvent.WinDoWorkConvert(zip), f => f.Close());

                XmlDocument converted = new XmlDocument();
                // The converted file lands under DataFiles with the _250 suffix added to the old
                // name.
                converted.Load(Path.Combine(root, "DataFiles", Mst, "02_TNDN_Q012024_250.xml"));
                // AW_60's value moved to AW_64 as the map says; AW_65 is not in the map and keeps
                // its value.
                Assert.Equal("125000000", converted.SelectSingleNode("//Cell[@CellID='AW_64']/@Value").Value);
                Assert.Equal("4730000", converted.SelectSingleNode("//Cell[@CellID='AW_65']/@Value").Value);
                Assert.Equal("1.0.0", converted.DocumentElement.GetAttribute("Version"));
                Assert.Single(shown);
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }
        }

        /// <summary>
        /// A signing certificate with its private key, issued to "MST:mst" and valid between the
        /// dates, put in the current user's personal store (under Mono the key goes to its key
        /// store with certmgr, as Mono's store keeps no keys of its own).
        /// </summary>
        private static X509Certificate2 AddCertificate(string root, string mst, DateTime from, DateTime to)
        {
            // Mono's key store now and then does not take a key certmgr imports: a new one is made.
            for (int attempt = 0; ; attempt++)
            {
                // Each attempt makes a fresh key pair and certificate.
                X509Certificate2 certificate = MakeCertificate(root, mst, from, to);
                X509Store check = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                check.Open(OpenFlags.ReadOnly);
                // The certificate counts only if the store holds an entry with the same thumbprint
                // that has a private key.
                bool withKey = check.Certificates.Find(X509FindType.FindByThumbprint, certificate.Thumbprint, false).Cast<X509Certificate2>().Any(c => c.HasPrivateKey);
                check.Close();
                // Attempts run 0 to 4. The fifth certificate is returned whether or not its key
                // was found.
                if (withKey || attempt == 4) return certificate;
                // A certificate without its key is removed before the next try, so no stale
                // entries pile up in the store.
                RemoveCertificate(certificate);
            }
        }

        private static X509Certificate2 MakeCertificate(string root, string mst, DateTime from, DateTime to)
        {
            SecureRandom random = new SecureRandom();
            RsaKeyPairGenerator keys = new RsaKeyPairGenerator();
            keys.Init(new KeyGenerationParameters(random, 2048));
            AsymmetricCipherKeyPair pair = keys.GenerateKeyPair();
            // The certificate is self-signed: the issuer and the subject are the same name, which
            // carries "MST:" followed by the tax code.
            X509Name name = new X509Name("CN=Cong ty A, UID=MST:" + mst);
            X509V3CertificateGenerator gen = new X509V3CertificateGenerator();
            gen.SetSerialNumber(BigInteger.ValueOf(DateTime.Now.Ticks));
            gen.SetIssuerDN(name);
            gen.SetSubjectDN(name);
            // The validity dates come straight from the caller; the expired test passes a window
            // that ended a year ago.
            gen.SetNotBefore(from);
            gen.SetNotAfter(to);
            gen.SetPublicKey(pair.Public);
            Org.BouncyCastle.X509.X509Certificate cert = gen.Generate(new Asn1SignatureFactory("SHA256WITHRSA", pair.Private, random));
            Pkcs12Store store = new Pkcs12StoreBuilder().SetUseDerEncoding(true).Build();
            store.SetKeyEntry("ca", new AsymmetricKeyEntry(pair.Private), new[] { new X509CertificateEntry(cert) });
            // The file name is the tax code followed by the start year, so a retry with the same
            // arguments overwrites the file.
            string pfx = Path.Combine(root, mst + from.Year + ".pfx");
            using (FileStream stream = File.Create(pfx))
                store.Save(stream, "x".ToCharArray(), random);

            // PersistKeySet keeps the key after this object is released, and UserKeySet puts it in
            // the user's key set.
            X509Certificate2 certificate = new X509Certificate2(pfx, "x", X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.UserKeySet | X509KeyStorageFlags.Exportable);
            X509Store my = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            my.Open(OpenFlags.ReadWrite);
            my.Add(certificate);
            my.Close();
            // The presence of the Mono.Runtime type detects Mono. The code waits for certmgr to
            // exit, so the key is imported before AddCertificate checks for it.
            if (Type.GetType("Mono.Runtime") != null)
                Process.Start(new ProcessStartInfo("certmgr", "-importKey -c -p x My " + pfx) { UseShellExecute = false, RedirectStandardOutput = true }).WaitForExit();
            return certificate;
        }

        private static void RemoveCertificate(X509Certificate2 certificate)
        {
            X509Store my = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            my.Open(OpenFlags.ReadWrite);
            my.Remove(certificate);
            my.Close();
        }

        /// <summary>Chooses the certificate in the program's certificate list, or closes it when the certificate is null.</summary>
        private static void ChooseCertificate(Form form, X509Certificate2 certificate)
        {
            if (certificate == null) { form.Close(); return; }
            ListView list = form.Controls.OfType<ListView>().Single();
            list.SelectedItems.Clear();
            // List items carry their certificate in Tag. The match is by thumbprint, and Single
            // fails if it is missing or listed twice.
            list.Items.Cast<ListViewItem>().Single(i => ((X509Certificate2)i.Tag).Thumbprint == certificate.Thumbprint).Selected = true;
            // Setting DialogResult on a modal form closes it with OK.
            form.DialogResult = DialogResult.OK;
        }

        /// <summary>Types the path into an open or save file dialog and presses its button.</summary>
        private static void ChooseFile(Form form, string path)
        {
            // The exact-type test leaves out classes derived from ComboBox, so only the dialog's
            // editable path box is picked.
            form.Controls.OfType<ComboBox>().Single(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
            // Matching either "Open" or "Save" lets one helper serve both kinds of file dialog.
            form.Controls.OfType<Button>().Single(b => b.Text == "Open" || b.Text == "Save").PerformClick();
        }

        private static string MessageText(Form form)
        {
            // The message form's private msgbox_text field is read by reflection. If the field is
            // missing, GetField returns null and GetValue throws.
            return (string)form.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(form);
        }

        private static string WriteExport(string root)
        {
            string export = Path.Combine(root, "02_TNDN-Q12024-L00.xml");
            // The export carries the install's tax code and a ct28 value that the signing test
            // later alters.
            File.WriteAllText(export, "<?xml version=\"1.0\" encoding=\"UTF-8\"?><HSoThueDTu xmlns=\"http://kekhaithue.gdt.gov.vn/TKhaiThue\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">"
                + "<HSoKhaiThue><TTinChung><NNT><mst>" + Mst + "</mst></NNT></TTinChung><CTieuTKhaiChinh><ct28>125000000</ct28></CTieuTKhaiChinh></HSoKhaiThue></HSoThueDTu>");
            return export;
        }

        [Fact]
        public void ExportedDeclarationIsSignedAndTheSignatureVerifies()
        {
            string cwd = Environment.CurrentDirectory;
            string root = MakeInstall("htkk_tools_sign");
            // The certificate is valid from yesterday to a year ahead, so it is valid now.
            X509Certificate2 certificate = AddCertificate(root, Mst, DateTime.Now.AddDays(-1), DateTime.Now.AddYears(1));
            try
            {
                string export = WriteExport(root);
                string signedFile = Path.Combine(root, "signed.xml");
                var messages = new List<string>();
                int step = 0;
                // The order is: the certificate list, the open dialog for the export, the save
                // dialog for the signed file, then any message, which is recorded and closed.
                WithDialogs(WinDoWorkEvent.WinDoWorkSignXml, f =>
                {
                    switch (step++)
                    {
                        case 0: ChooseCertificate(f, certificate); break;
                        case 1: ChooseFile(f, export); break;
                        case 2: ChooseFile(f, signedFile); break;
                        default: messages.Add(MessageText(f)); f.Close(); break;
                    }
                });

                Assert.Equal(new[] { "Ký điện tử thành công." }, messages);
                XmlDocument signed = new XmlDocument();
                signed.Load(signedFile);
                SignedXml signature = new SignedXml(signed);
                // The first Signature element in the XML-DSig namespace is loaded.
                signature.LoadXml((XmlElement)signed.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0]);
                // The true argument checks only the signature, not the certificate's chain, which
                // a self-signed certificate would fail.
                Assert.True(signature.CheckSignature(certificate, true));
                signed.GetElementsByTagName("ct28")[0].InnerText = "1";
                // Changing ct28 after signing breaks the signature, so ct28 is covered by what was
                // signed.
                Assert.False(signature.CheckSignature(certificate, true));
            }
            finally
            {
                RemoveCertificate(certificate);
                Environment.CurrentDirectory = cwd;
            }
        }

        [Fact]
        public void CertificateOfAnotherTaxCodeIsRefused()
        {
            AssertRefused("htkk_tools_othermst", "0309999999", DateTime.Now.AddDays(-1), DateTime.Now.AddYears(1), "Mã số thuế đăng nhập khác với mã số thuế của CA. Hãy kiểm tra lại.");
        }

        [Fact]
        public void ExpiredCertificateIsRefused()
        {
            AssertRefused("htkk_tools_expired", Mst, DateTime.Now.AddYears(-2), DateTime.Now.AddYears(-1), "CA đã hết hiệu lực. Hãy kiểm tra lại.");
        }

        /// <summary>The certificate is refused with the message, the list comes back, and closing it ends the signing.</summary>
        private static void AssertRefused(string name, string mst, DateTime from, DateTime to, string message)
        {
            string cwd = Environment.CurrentDirectory;
            string root = MakeInstall(name);
            X509Certificate2 certificate = AddCertificate(root, mst, from, to);
            try
            {
                var seen = new List<string>();
                int step = 0;
                WithDialogs(WinDoWorkEvent.WinDoWorkSignXml, f =>
                {
                    switch (step++)
                    {
                        // The list is recorded by form name before the certificate is chosen.
                        case 0: seen.Add(f.Name); ChooseCertificate(f, certificate); break;
                        case 1: seen.Add(MessageText(f)); f.Close(); break;
                        // After the refusal the list opens again; closing it here ends the
                        // signing, so a fourth window would fail the expected sequence.
                        default: seen.Add(f.Name); f.Close(); break;
                    }
                });
                Assert.Equal(new[] { "frmChonCA", message, "frmChonCA" }, seen);
            }
            finally
            {
                RemoveCertificate(certificate);
                Environment.CurrentDirectory = cwd;
            }
        }
    }
}
