/*
 * Checks that HTKKCMCSheetInfo reads a data template and a saved data file into its model of
 * static cells and tables, and that a table bound from a sheet by HTKKCMCXML is written so that it
 * reads back the same. Both tests fill one template string: the first placeholder takes RowData
 * elements, the second the footer's cell ID and the third its value.
 */
using System.IO;
using System.Xml;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Entity;
using Xunit;

namespace HTKK.Tests
{
    public class EntityTests
    {
        // A data template: a static cell, and a table (header C19, columns C and D from row 20,
        // footer D21). A saved file is the same with the values and the positions of the moment.
        const string Template =
            "<Sections Version=\"2.0.0\">" +
            "<Section Dynamic=\"0\"><Cells><Cell Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct21\" CellID=\"AB_12\" CellID2=\"\" ChildCell=\"\" SelectedValue=\"\" ParentCell=\"\" Value=\"0\" DefaultValue=\"0\" Controltype=\"16\"/></Cells></Section>" +
            "<Section Dynamic=\"1\" id=\"1\" TableName=\"T1\" TablePath=\"PLuc/BangKe\">" +
            "<Location><TableTemplateRowStart>19</TableTemplateRowStart><DataLocationTemplateRowStart>20</DataLocationTemplateRowStart></Location>" +
            "<Header><Cell Path=\"tenBang\" CellID=\"C_19\" Value=\"\" Controltype=\"0\"/></Header>" +
            "<RowInfo><Cell Path=\"ten\" CellID=\"C\" DefaultValue=\"\" Controltype=\"0\"/><Cell Path=\"soTien\" CellID=\"D\" DefaultValue=\"0\" Controltype=\"16\"/></RowInfo>" +
            "{0}<Footer><Cell Path=\"tongCong\" CellID=\"{1}\" Value=\"{2}\" Controltype=\"16\"/></Footer>" +
            "</Section></Sections>";

        /// <summary>
        /// Writes the text under a fixed name in the temp folder, replacing any file from an
        /// earlier run, and returns the full path for GetDetailSheetInfo to read.
        /// </summary>
        static string WriteFile(string name, string content)
        {
            string path = Path.Combine(Path.GetTempPath(), name);
            File.WriteAllText(path, content);
            return path;
        }

        [Fact]
        public void TemplateAndSavedFileAreReadIntoTheModel()
        {
            var template = new HTKKCMCSheetInfo();
            // With no RowData and the footer at D_21, the table gets only the default row built
            // from the RowInfo DefaultValues "" and "0".
            template.GetDetailSheetInfo(WriteFile("htkk_entity_tpl.xml", string.Format(Template, "", "D_21", "0")));
            var saved = new HTKKCMCSheetInfo();
            // Each RowData splits on "###" into the values of columns C and D; the footer sits at
            // D_22, one row below the template's, because there is one more data row.
            saved.GetDetailSheetInfo(WriteFile("htkk_entity_data.xml", string.Format(Template, "<RowData>a###100</RowData><RowData>b###50</RowData>", "D_22", "150")));

            // "AB_12": column AB is the 28th, row 12.
            HTKKCMCCellInfo cell = saved.StaticCells[0];
            Assert.Equal("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct21", cell.Path);
            Assert.Equal(12, cell.CellTemplate.RowIndex);
            Assert.Equal(28, cell.CellTemplate.ColIndex);
            Assert.Null(cell.ChildCell);

            // The template's table holds one default row; the saved one its two rows.
            HTKKCMCTableInfo table = template.GetTable("1", "T1");
            Assert.Equal(new[] { "", "0" }, table.RowsValues[0].RowValue);
            table = saved.GetTable("1", "T1");
            Assert.Equal(20, table.Location.DataLocationTemplateRowStart);
            // RowInfo column letters become 1-based indexes, so C is 3 and D is 4.
            Assert.Equal(new[] { 3, 4 }, table.RowsInfo.Cells.ConvertAll(c => c.CellTemplate.ColIndex));
            Assert.Equal(2, table.RowsValues.Count);
            Assert.Equal(new[] { "b", "50" }, table.RowsValues[1].RowValue);
            Assert.Equal(22, table.Footer.StaticCells[0].CellTemplate.RowIndex);
            Assert.Equal("150", table.Footer.StaticCells[0].Value);
            // TableLength counts the data rows read, here the two RowData entries.
            Assert.Equal(2, table.TableLength);
            // Rows are 1-based here: row 21 is the second data row, so it belongs to table 0,
            // while row 22 is the footer, outside the data rows, and gives -1.
            Assert.Equal(0, saved.GetTableIndex(21, 4));
            Assert.Equal(-1, saved.GetTableIndex(22, 4));
        }

        [Fact]
        public void TableIsSavedAsItIsReadBack()
        {
            string templatePath = WriteFile("htkk_entity_tpl.xml", string.Format(Template, "", "D_21", "0"));
            var sInfo = new HTKKCMCSheetInfo();
            sInfo.GetDetailSheetInfo(templatePath);
            HTKKCMCTableInfo table = sInfo.Tables[0];

            // A second row entered under the first, as the sheet's row insertion records it.
            table.addNewDefaultRow(1);
            table.IncrementFooter(20, 1);
            // SheetView indexes are 0-based, so row 18 is the header cell C19, rows 19 and 20 are
            // data rows 20 and 21, and row 21, column 3 is the moved footer D22.
            var sView = new SheetView();
            sView.Cells[18, 2].Text = "Bang 1";
            sView.Cells[19, 2].Text = "a";
            sView.Cells[19, 3].Value = 100.0;
            sView.Cells[20, 2].Text = "b";
            sView.Cells[20, 3].Value = 50.0;
            sView.Cells[21, 3].Value = 150.0;

            // As WinDoWorkSheetSave saves a table section.
            var sXML = new HTKKCMCXML(templatePath);
            XmlNode n = sXML.XDocument.SelectSingleNode("/Sections/Section[@Dynamic='1']");
            HTKKCMCTableInfo tableInfo = sInfo.GetTable(n.Attributes["id"].Value, n.Attributes["TableName"].Value);
            sXML.BindDataTableToTableNode(sView, n, tableInfo, tableInfo.Clone());
            string savedPath = Path.Combine(Path.GetTempPath(), "htkk_entity_saved.xml");
            sXML.XDocument.Save(savedPath);

            // Reading the written file back must return the sheet's values, with 100.0 and 50.0
            // written as "100" and "50", and the footer at its new row 22.
            var saved = new HTKKCMCSheetInfo();
            saved.GetDetailSheetInfo(savedPath);
            HTKKCMCTableInfo read = saved.Tables[0];
            Assert.Equal("Bang 1", read.Header.StaticCells[0].Value);
            Assert.Equal(new[] { "a", "100" }, read.RowsValues[0].RowValue);
            Assert.Equal(new[] { "b", "50" }, read.RowsValues[1].RowValue);
            Assert.Equal(22, read.Footer.StaticCells[0].CellTemplate.RowIndex);
            Assert.Equal("150", read.Footer.StaticCells[0].Value);
        }
    }
}
