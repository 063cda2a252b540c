/*
 * Builds two parts of an XML declaration export and checks one group of spreadsheet cells.
 * ExportXML_0 copies the period's hachToan sub-item value into the tieuMucHachToan element.
 * ExportTableF7XML_8 reads the product name cells from sheet 8 and adds one congNghe_sanPham
 * element per name. CheckTongCot6MucIVP1P3_ND132 checks seven column-6 cells of the PL_GDLK2-01
 * appendix as a group. If none of their rows holds a positive value in column V, it flags all
 * seven; otherwise it clears their validation.
 */
namespace TAX.HTKK.Business {
    using System;
    using System.Windows.Forms;
    using System.Xml;
    using FarPoint.Win.Spread;
    using Newtonsoft.Json.Linq;
    using System.Resources;
    using TAX.HTKK.Utilities;
    using TAX.HTKK.Utilities.Entity;
    using TAX.HTKK.Utilities.Core;
    using System.Reflection;

    public partial class AppendixPl03Binder {
        /// <summary>
        /// Returns the year before the current system-clock year, so a clock in year N yields N-1.
        /// </summary>
        public int GetDefaultYear() {
            return DateTime.Now.Year - 1;
        }

        /// <summary>
        /// Takes the caller's current warning level and returns it, raised to 2 only when the group
        /// check fails. The caller should keep the returned value, since the int is passed by
        /// value.
        /// </summary>
        private static int CheckTongCot6MucIVP1P3_ND132(int iwarningColor, SheetView sView, HTKKCMCSheetInfo sheetInfo) {
            try {
                HTKKCMCCellInfo c106, c1061, c1062, c109, c1091, c1092, c1093;
                // A path with no matching static cell leaves its variable null. The first
                // dereference below then throws, and the catch returns the incoming warning level
                // unchanged.
                c106 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_1/ct06"));
                c1061 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_4/ct06"));
                c1062 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_6/ct06"));
                c109 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_7/ct06"));
                c1091 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_9/ct06"));
                c1092 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_3/Dong_1/ct06"));
                c1093 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_3/Dong_2/ct06"));
                bool isContainValue = false;
                // Every row is read in column V, not in the cell's own column. CellTemplate
                // indexes and the V column index are reduced by 1 to address the zero-based
                // spread. One positive number in any of the seven rows is enough for the group to
                // pass.
                if (
                    ConvertHelpers.ToNumber(sView.Cells[c106.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0 ||
                    ConvertHelpers.ToNumber(sView.Cells[c1061.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0 ||
                    ConvertHelpers.ToNumber(sView.Cells[c1062.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0 ||
                    ConvertHelpers.ToNumber(sView.Cells[c109.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0 ||
                    ConvertHelpers.ToNumber(sView.Cells[c1091.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0 ||
                    ConvertHelpers.ToNumber(sView.Cells[c1092.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0 ||
                    ConvertHelpers.ToNumber(sView.Cells[c1093.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0) {
                    isContainValue = true;
                }

                // When the whole group is empty or non-positive, all seven cells are highlighted
                // with the same E_88 message, so the error shows on the group rather than on one
                // cell.
                if (!isContainValue) {
                    HTKKFile.SetNodeBackGroundPink(sView, c106.CellTemplate.RowIndex - 1, c106.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")), 0);
                    HTKKFile.SetNodeBackGroundPink(sView, c1061.CellTemplate.RowIndex - 1, c1061.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")), 0);
                    HTKKFile.SetNodeBackGroundPink(sView, c1062.CellTemplate.RowIndex - 1, c1062.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")), 0);
                    HTKKFile.SetNodeBackGroundPink(sView, c109.CellTemplate.RowIndex - 1, c109.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")), 0);
                    HTKKFile.SetNodeBackGroundPink(sView, c1091.CellTemplate.RowIndex - 1, c1091.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")), 0);
                    HTKKFile.SetNodeBackGroundPink(sView, c1092.CellTemplate.RowIndex - 1, c1092.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")), 0);
                    HTKKFile.SetNodeBackGroundPink(sView, c1093.CellTemplate.RowIndex - 1, c1093.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")), 0);
                    iwarningColor = 2;
                }
                else {
                    // Clears any earlier highlight on all seven cells, so a group that was fixed
                    // after an earlier failure no longer shows the error.
                    HTKKFile.RemoveValidate(sView, c106.CellTemplate.RowIndex - 1, c106.CellTemplate.ColIndex - 1, true);
                    HTKKFile.RemoveValidate(sView, c1061.CellTemplate.RowIndex - 1, c1061.CellTemplate.ColIndex - 1, true);
                    HTKKFile.RemoveValidate(sView, c1062.CellTemplate.RowIndex - 1, c1062.CellTemplate.ColIndex - 1, true);
                    HTKKFile.RemoveValidate(sView, c109.CellTemplate.RowIndex - 1, c109.CellTemplate.ColIndex - 1, true);
                    HTKKFile.RemoveValidate(sView, c1091.CellTemplate.RowIndex - 1, c1091.CellTemplate.ColIndex - 1, true);
                    HTKKFile.RemoveValidate(sView, c1092.CellTemplate.RowIndex - 1, c1092.CellTemplate.ColIndex - 1, true);
                    HTKKFile.RemoveValidate(sView, c1093.CellTemplate.RowIndex - 1, c1093.CellTemplate.ColIndex - 1, true);
                }
            }
            catch (Exception ex) {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return iwarningColor;
        }
        #region Export XML
        //ND132
        #region PHẦN A
        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, System.Xml.XmlNode xmlNode) {
            try {
                // The leading "//" searches the whole document that owns xmlNode, not only
                // xmlNode's own children.
                XmlNode nodeTieuMucHachToan = xmlNode.SelectSingleNode("//tieuMucHachToan");
                // The template's existing text is kept when the element is absent or the period
                // value is null or empty.
                if (nodeTieuMucHachToan != null & !string.IsNullOrEmpty(PeriodInfo.TieuMucHachToanVal)) {
                    nodeTieuMucHachToan.InnerText = PeriodInfo.TieuMucHachToanVal;
                }
            }
            catch (Exception ex) {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

        public void ExportTableF7XML_8(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKPeriodInfo PeriodInfo, XmlNode xmlNode, HTKKCMCToKhaiInfo ToKhaiInfo) {
            try {
                // Index 8 picks both the sheet metadata here and winFpSpread.Sheets[8] below, so
                // the two must stay aligned.
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[8];
                if (sheetInfo != null) {
                    XmlNodeList noidunghang = xmlNode.SelectNodes("//PLuc_03_3D_TNDN/NoiDungPL03_3D");
                    // Table j is paired by position with the j-th NoiDungPL03_3D element.
                    for (int n = 0, j = 0; j < sheetInfo.Tables.Count; j++) {
                        XmlNode noidunghangj = noidunghang[j];
                        // Walks the header cells from last to index 1, so the cell at index 0 is
                        // never examined.
                        for (int k = sheetInfo.Tables[j].Header.StaticCells.Count - 1; k > 0; k--) {
                            n = 0;
                            // Only numbered variants of the congNghe_sanPham/ten path qualify; the
                            // plain path is skipped because the template's first element already
                            // holds it.
                            if (sheetInfo.Tables[j].Header.StaticCells[k].Path.IndexOf("congNghe_sanPham/ten") > -1 && !sheetInfo.Tables[j].Header.StaticCells[k].Path.Equals("congNghe_sanPham/ten")) {
                                string tb = winFpSpread.Sheets[8].Cells[sheetInfo.Tables[j].Header.StaticCells[k].CellTemplate.RowIndex - 1, sheetInfo.Tables[j].Header.StaticCells[k].CellTemplate.ColIndex - 1].Text;
                                // Blank cells add no element.
                                if (tb != "") {

                                    // The first congNghe_sanPham is set to ID_1 before it is
                                    // cloned, under whichever spelling of the id attribute the
                                    // template uses.
                                    if (noidunghangj.SelectNodes("congNghe_sanPham")[0].Attributes["id"] != null) noidunghangj.SelectNodes("congNghe_sanPham")[0].Attributes["id"].Value = "ID_1";
                                    if (noidunghangj.SelectNodes("congNghe_sanPham")[0].Attributes["ID"] != null) noidunghangj.SelectNodes("congNghe_sanPham")[0].Attributes["ID"].Value = "ID_1";

                                    // Clone copies the first element with its children, so each
                                    // new element has the template's full structure, including its
                                    // ten child.
                                    XmlNode dongnode = noidunghangj.SelectNodes("congNghe_sanPham")[0].Clone();
                                    string ten = sheetInfo.Tables[j].Header.StaticCells[k].Path;
                                    dongnode.SelectSingleNode("ten").InnerText = tb;

                                    // The id comes from the last character of the header path plus
                                    // one. A path ending in 2 gives ID_3.
                                    if (dongnode.Attributes["id"] != null) dongnode.Attributes["id"].Value = "ID_" + (ConvertHelpers.ConvertToInt(ten.Substring(ten.Length - 1, 1), 0) + 1).ToString();
                                    if (dongnode.Attributes["ID"] != null) dongnode.Attributes["ID"].Value = "ID_" + (ConvertHelpers.ConvertToInt(ten.Substring(ten.Length - 1, 1), 0) + 1).ToString();

                                    // Each clone goes directly after the first element while the
                                    // cells are walked from last to first. The inserted elements
                                    // therefore end up in the same order as the header cells.
                                    noidunghangj.InsertAfter(dongnode, noidunghangj.SelectNodes("congNghe_sanPham")[0]);
                                    n++;
                                }
                            }
                            if (n >= 5) {
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex) {
                // Unlike the other methods here, a failure is logged and then rethrown, so the
                // export caller sees it.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }


        #endregion
    }
}
