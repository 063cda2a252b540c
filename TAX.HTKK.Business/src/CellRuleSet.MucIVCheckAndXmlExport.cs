/*
 * Validates and exports parts of a tax declaration kept in a FarPoint spreadsheet. The check finds
 * seven fixed rows by their XML paths and reads column V of each. When none of them holds a
 * positive amount, it marks those rows' cells pink with message E_88 and returns warning level 2;
 * otherwise it clears their validation marks. The export methods write spreadsheet and period
 * values into an XML template: one fills a single node, and the other clones a template child node
 * for each filled header cell of sheet 8. The check and both exports log exceptions, and the table
 * export also rethrows them.
 */
using System;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using System.Xml;
using System.Reflection;

namespace TAX.HTKK.Business
{
    public partial class CellRuleSet
    {
        #region DORVILIN Checking
        /// <summary>
        ///  Chức năng: Kiểm tra tổng cột 6 mục IV phần I P1P3 - ND132
        /// </summary>
        private static int CheckTongCot6MucIVP1P3_ND132(int iwarningColor, SheetView sView, HTKKCMCSheetInfo sheetInfo)
        {
            try
            {
                // Each StaticCells entry is looked up by its full XML path. Find returns null when
                // a path is absent, so the first use below throws into the catch, which logs it
                // and returns the incoming warning color unchanged.
                var cell55 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_1/ct06"));
                var cell56_new = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_4/ct06"));
                var cell57_new = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_6/ct06"));
                var cell58_new = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_7/ct06"));
                var cell59_new = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_9/ct06"));
                var cell60_new = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_3/Dong_1/ct06"));
                var cell61_new = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_3/Dong_2/ct06"));

                bool has_khac_0 = false;

                // Template row and column indexes are 1-based and the sheet is 0-based, hence the
                // -1 on each. The amount tested comes from column V of each row, while the mark
                // below goes on the cell's own template column. One positive value is enough, e.g.
                // 5 in one row and 0 in the rest sets the flag; zero or negative values do not.
                if (ConvertHelpers.ToNumber(sView.Cells[cell55.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0 ||
                    ConvertHelpers.ToNumber(sView.Cells[cell56_new.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0 ||
                    ConvertHelpers.ToNumber(sView.Cells[cell57_new.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0 ||
                    ConvertHelpers.ToNumber(sView.Cells[cell58_new.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0 ||
                    ConvertHelpers.ToNumber(sView.Cells[cell59_new.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0 ||
                    ConvertHelpers.ToNumber(sView.Cells[cell60_new.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0 ||
                    ConvertHelpers.ToNumber(sView.Cells[cell61_new.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0)
                {
                    has_khac_0 = true;
                }

                if (!has_khac_0)
                {
                    // All seven cells get the same E_88 message together, and level 2 replaces the
                    // value passed in as the method's result.
                    HTKKFile.SetNodeBackGroundPink(sView, cell55.CellTemplate.RowIndex - 1, cell55.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")));
                    HTKKFile.SetNodeBackGroundPink(sView, cell56_new.CellTemplate.RowIndex - 1, cell56_new.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")));
                    HTKKFile.SetNodeBackGroundPink(sView, cell57_new.CellTemplate.RowIndex - 1, cell57_new.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")));
                    HTKKFile.SetNodeBackGroundPink(sView, cell58_new.CellTemplate.RowIndex - 1, cell58_new.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")));
                    HTKKFile.SetNodeBackGroundPink(sView, cell59_new.CellTemplate.RowIndex - 1, cell59_new.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")));
                    HTKKFile.SetNodeBackGroundPink(sView, cell60_new.CellTemplate.RowIndex - 1, cell60_new.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")));
                    HTKKFile.SetNodeBackGroundPink(sView, cell61_new.CellTemplate.RowIndex - 1, cell61_new.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")));
                    iwarningColor = 2;
                }
                else
                {
                    // Clearing all seven removes marks left by an earlier run in which no row was
                    // positive.
                    HTKKFile.RemoveValidate(sView, cell55.CellTemplate.RowIndex - 1, cell55.CellTemplate.ColIndex - 1, true);
                    HTKKFile.RemoveValidate(sView, cell56_new.CellTemplate.RowIndex - 1, cell56_new.CellTemplate.ColIndex - 1, true);
                    HTKKFile.RemoveValidate(sView, cell57_new.CellTemplate.RowIndex - 1, cell57_new.CellTemplate.ColIndex - 1, true);
                    HTKKFile.RemoveValidate(sView, cell58_new.CellTemplate.RowIndex - 1, cell58_new.CellTemplate.ColIndex - 1, true);
                    HTKKFile.RemoveValidate(sView, cell59_new.CellTemplate.RowIndex - 1, cell59_new.CellTemplate.ColIndex - 1, true);
                    HTKKFile.RemoveValidate(sView, cell60_new.CellTemplate.RowIndex - 1, cell60_new.CellTemplate.ColIndex - 1, true);
                    HTKKFile.RemoveValidate(sView, cell61_new.CellTemplate.RowIndex - 1, cell61_new.CellTemplate.ColIndex - 1, true);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return iwarningColor;
        }
        #endregion
        public int GetDefaultYear()
        {
            // Uses the local clock, so the result is the year before the machine's current local
            // year.
            return DateTime.Now.Year - 1;
        }

        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                // The leading // searches the whole owning document, not only below xmlNode, and
                // takes the first match. When the node is missing or the period value is null or
                // empty, the template text is left as it was.
                var tieumuchachtoan = xmlNode.SelectSingleNode("//tieuMucHachToan");
                if (tieumuchachtoan != null && !string.IsNullOrEmpty(PeriodInfo.TieuMucHachToanVal))
                {
                    tieumuchachtoan.InnerText = PeriodInfo.TieuMucHachToanVal;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void ExportTableF7XML_8(FpSpread winFpSpread, HTKKPeriodInfo PeriodInfo, XmlNode xmlNode, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // Sheet 8's info is paired with winFpSpread.Sheets[8]. The j-th table is paired by
                // position with the j-th NoiDungPL03_3D node, so the template needs at least as
                // many such nodes as there are tables.
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[8];
                if (sInfo != null)
                {
                    XmlNodeList xmlNodeList = xmlNode.SelectNodes("//PLuc_03_3D_TNDN/NoiDungPL03_3D");
                    for (int i = 0, j = 0; j < sInfo.Tables.Count; j++)
                    {
                        XmlNode nodePL03 = xmlNodeList[j];
                        // Header cells are walked from the last one down to index 1, so index 0 is
                        // never visited. A path exactly equal to congNghe_sanPham/ten is skipped,
                        // which leaves only paths that extend it.
                        for (int u = sInfo.Tables[j].Header.StaticCells.Count - 1; u > 0; u--)
                        {
                            i = 0;
                            if (sInfo.Tables[j].Header.StaticCells[u].Path.IndexOf("congNghe_sanPham/ten") > -1 && 
                                (!(sInfo.Tables[j].Header.StaticCells[u].Path.Equals("congNghe_sanPham/ten"))))
                            {
                                string cellValue = winFpSpread.Sheets[8].Cells[
                                        sInfo.Tables[j].Header.StaticCells[u].CellTemplate.RowIndex - 1,
                                        sInfo.Tables[j].Header.StaticCells[u].CellTemplate.ColIndex - 1].Text;
                                if (cellValue != "")
                                {
                                    // The first congNghe_sanPham node serves as the template. Its
                                    // id, in either casing, is set to ID_1 before cloning, and
                                    // Clone copies it together with its children.
                                    if (nodePL03.SelectNodes("congNghe_sanPham")[0].Attributes["id"] != null)
                                        nodePL03.SelectNodes("congNghe_sanPham")[0].Attributes["id"].Value = "ID_1";
                                    if (nodePL03.SelectNodes("congNghe_sanPham")[0].Attributes["ID"] != null)
                                        nodePL03.SelectNodes("congNghe_sanPham")[0].Attributes["ID"].Value = "ID_1";

                                    XmlNode newNode = nodePL03.SelectNodes("congNghe_sanPham")[0].Clone();
                                    string strTemp = sInfo.Tables[j].Header.StaticCells[u].Path;
                                    newNode.SelectSingleNode("ten").InnerText = cellValue;
                                    if (newNode.Attributes["id"] != null)
                                        newNode.Attributes["id"].Value = "ID_" + (ConvertHelpers.ConvertToInt(strTemp.Substring(strTemp.Length - 1, 1)) + 1);
                                    if (newNode.Attributes["ID"] != null)
                                        newNode.Attributes["ID"].Value = "ID_" + (ConvertHelpers.ConvertToInt(strTemp.Substring(strTemp.Length - 1, 1)) + 1);
                                    // Each clone goes directly after the first node. Because cells
                                    // are visited in descending order, a lower cell visited later
                                    // lands before the earlier ones: cells ending in 3 and then 2
                                    // yield ID_1, ID_3, ID_4 in document order.
                                    nodePL03.InsertAfter(newNode, nodePL03.SelectNodes("congNghe_sanPham")[0]);
                                    i++;
                                }
                            }
                            if (i >= 5)
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the other methods, this one rethrows after logging, so the caller sees
                // the export fail.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
    }
}
