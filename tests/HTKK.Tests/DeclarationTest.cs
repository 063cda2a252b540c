using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using FarPoint.Win.Spread;
using Xunit;

namespace HTKK.Tests
{
    /// <summary>
    /// What the tests of a declaration window share: message boxes answered as they show (their
    /// texts kept in messages), Mono's save and open dialogs given saveAs, the working folder
    /// restored at the end, and the steps a user takes on the spread and the toolbar.
    /// </summary>
    public abstract class DeclarationTest : IDisposable
    {
        protected const string Ns = "http://kekhaithue.gdt.gov.vn/TKhaiThue";
        private readonly string cwd = Environment.CurrentDirectory;
        private readonly Timer answer = new Timer { Interval = 50 };
        protected readonly List<string> messages = new List<string>();
        protected string root, saveAs;

        protected DeclarationTest()
        {
            // Message boxes are answered and their texts kept; the save or open dialog gets saveAs.
            answer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToList())
                {
                    Control[] label = form.Controls.Find("lblMessage", true);
                    if (label.Length > 0)
                    {
                        messages.Add(label[0].Text);
                        form.Close();
                    }
                    else if (form.Text.StartsWith("Tệp") || form.Text.StartsWith("Chọn tệp"))
                    {
                        All(form).OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = saveAs;
                        All(form).OfType<Button>().First(b => b.Text == "Save" || b.Text == "Open").PerformClick();
                    }
                }
            };
            answer.Start();
        }

        public virtual void Dispose()
        {
            answer.Dispose();
            Environment.CurrentDirectory = cwd;
        }

        /// <summary>Toolbar "Kết xuất", XML or Excel in the panel, "Kết xuất", the file named in the save dialog.</summary>
        protected string Export(bool excel, string name)
        {
            saveAs = Path.Combine(root, name);
            Click("btnKetXuat");
            frmWinSelectExport panel = All(WinSettings.myWinToKhai).OfType<frmWinSelectExport>().Single();
            Box<RadioButton>(panel, excel ? "radKetXuatExcel" : "radKetXuatXML").Checked = true;
            Box<Button>(panel, "btnExport").PerformClick();
            return saveAs;
        }

        /// <summary>The file read with the form's schema from the install, failing on any schema error.</summary>
        protected XmlDocument Validated(string file, string xsd)
        {
            XmlReaderSettings settings = new XmlReaderSettings { ValidationType = ValidationType.Schema };
            settings.Schemas.Add(Ns, Path.Combine(root, "InterfaceTemplates", "xsd", xsd));
            settings.ValidationEventHandler += (s, e) => Assert.Fail(e.Message);
            XmlDocument xml = new XmlDocument();
            using (XmlReader reader = XmlReader.Create(file, settings)) xml.Load(reader);
            return xml;
        }

        // A key pressed on the spread (or on its editor, which hands its keys to the spread).
        protected static void Key(FpSpread spread, Keys key)
        {
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(spread, new object[] { new KeyEventArgs(key) });
        }

        // The editor (text box or drop-down) opened (F2) on a cell of the active sheet (0-based),
        // any edit open before left.
        protected static Control Edit(FpSpread spread, int row, int col)
        {
            Key(spread, Keys.Escape);
            spread.ActiveSheet.SetActiveCell(row, col);
            Key(spread, Keys.F2);
            return spread.Controls.Cast<Control>().Single(c => c is TextBoxBase || c is ComboBox);
        }

        // Text typed in a cell's editor and committed with Enter.
        protected static void Type(FpSpread spread, int row, int col, string text)
        {
            Edit(spread, row, col).Text = text;
            Key(spread, Keys.Enter);
        }

        // A key pressed on a row of the active sheet, in its first input column (C).
        protected static void Press(FpSpread spread, int row, Keys key)
        {
            Edit(spread, row, 2);
            Key(spread, key);
        }

        // A button of the declaration window's toolbar, and the events it leaves run.
        protected static void Click(string button)
        {
            Box<Button>(WinSettings.myWinToKhai, button).PerformClick();
            Application.DoEvents();
        }

        // The one control of that name under the parent.
        protected static T Box<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }

        // Every control under the parent, the ones under each after it.
        protected static IEnumerable<Control> All(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control c in All(child)) yield return c;
            }
        }
    }
}
